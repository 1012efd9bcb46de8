// The start: plays the host's part that Unity's player has. It sets the two Application folders,
// registers the scenes, loads StartScene and runs frames, one typed command at a time.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Player
{
    public static void Main()
    {
        // Where Unity's player keeps a game's saves on Linux.
        Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "DefaultCompany", "PipePuzzle"));
        Engine.Out.Write(Engine.Screen());
        string line;
        while ((line = Console.ReadLine()) != null && Command(line))
        {
        }
    }

    public static void Start(string persistentDataPath)
    {
        Engine.Reset();
        Application.persistentDataPath = persistentDataPath;
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Scenes.Register();
        SceneManager.LoadScene("StartScene");
        Engine.Run(1);
    }

    // Runs one command, then about a second of game time; false for quit.
    public static bool Command(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        if (words[0] == "quit")
        {
            return false;
        }
        if (words[0] == "show")
        {
            Engine.Out.Write(Engine.Screen());
            return true;
        }
        if (words[0] == "wait" && words.Length > 1)
        {
            Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
            return true;
        }
        var target = words.Length > 1 ? Find(words[1]) : null;
        if (target == null)
        {
            Engine.Out.WriteLine(words.Length > 1 ? "nothing called " + words[1] + " on the screen" : "usage: tap|drag|swipe|type|slide NAME ...");
            return true;
        }
        Vector2 from = target.transform.position;
        var arg = words.Length > 2 ? words[2] : "";
        switch (words[0])
        {
            case "tap":
                Engine.Press(from);
                Engine.Release();
                break;
            case "drag":
                var to = Find(arg);
                if (to != null)
                {
                    Stroke(from, to.transform.position);
                }
                break;
            case "swipe":
                var dirs = new[] { "up", "down", "left", "right" };
                var i = Array.IndexOf(dirs, arg);
                if (i >= 0)
                {
                    Stroke(from, from + new Vector2(i == 2 ? -150 : i == 3 ? 150 : 0, i == 0 ? 150 : i == 1 ? -150 : 0));
                }
                break;
            case "type":
                var field = target.GetComponent<InputField>();
                if (field != null && field.interactable)
                {
                    field.text = arg;
                }
                break;
            case "slide":
                var slider = target.GetComponent<Slider>();
                if (slider != null && slider.interactable)
                {
                    Engine.Guard(() => slider.value = float.Parse(arg, CultureInfo.InvariantCulture));
                }
                break;
            default:
                Engine.Out.WriteLine("unknown command " + words[0]);
                return true;
        }
        Engine.Run(1);
        return true;
    }

    // A press, a move in short steps, a release: the game's raycasts and gestures see it.
    static void Stroke(Vector2 from, Vector2 to)
    {
        Engine.Press(from);
        for (var k = 1; k <= 10; k++)
        {
            Engine.Move(from + new Vector2((to.x - from.x) * k / 10, (to.y - from.y) * k / 10));
        }
        Engine.Release();
    }

    // NAME is an object the screen shows; NAME#k picks the k-th of that name.
    static GameObject Find(string name)
    {
        var parts = name.Split('#');
        var k = parts.Length > 1 && int.TryParse(parts[1], out var n) ? n : 1;
        return Engine.Shown().Select(s => s.go).Where(go => go.name == parts[0]).Skip(k - 1).FirstOrDefault();
    }
}
