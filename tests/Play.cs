using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the player on a fresh save folder and types commands into it, as a user does.
public abstract class Play : IDisposable
{
    protected readonly string Data = Directory.CreateTempSubdirectory().FullName;
    readonly StringWriter output = new StringWriter();

    protected Play()
    {
        Engine.Out = output;
        Player.Start(Data);
    }

    public void Dispose()
    {
        Engine.Reset();
        Engine.Out = Console.Out;
        Directory.Delete(Data, true);
    }

    // Runs the commands; gives what they printed.
    protected string Do(params string[] commands)
    {
        output.GetStringBuilder().Clear();
        foreach (var command in commands)
        {
            Player.Command(command);
        }
        return output.ToString();
    }

    protected static string Screen => Engine.Screen();

    // The screen's line for the first object of that name, and the line under it.
    protected static string Line(string name, int below = 0)
    {
        var lines = Screen.Split('\n').Select(l => l.Trim()).ToList();
        var i = lines.FindIndex(l => l == name || l.StartsWith(name + " "));
        return i < 0 ? null : lines[i + below];
    }

    // Custom levels 0..n-1, as the editor saves them.
    protected void Levels(params string[] levels)
    {
        var dir = Directory.CreateDirectory(Path.Combine(Data, "LevelData")).FullName;
        File.WriteAllText(Path.Combine(dir, "AllLevel.json"), "[" + string.Join(",", Enumerable.Range(0, levels.Length)) + "]");
        for (var i = 0; i < levels.Length; i++)
        {
            File.WriteAllText(Path.Combine(dir, "Level" + i + ".json"), levels[i]);
        }
    }

    protected static string Level(int width, int height, params string[] pipes) =>
        $"{{\"width\":{width},\"height\":{height},\"data\":[{string.Join(",", pipes)}]}}";

    // flags: r rotate, d drag, m move.
    protected static string Pipe(int x, int y, int type, int angle, string flags = "") =>
        $"{{\"x\":{x},\"y\":{y},\"type\":{type},\"angle\":{angle},\"canRotate\":{B(flags, 'r')},\"canDrag\":{B(flags, 'd')},\"canMove\":{B(flags, 'm')}}}";

    static string B(string flags, char f) => flags.Contains(f) ? "true" : "false";

    // Inlet straight down into an outlet that opens up: fixed, and solved as stored.
    protected static readonly string Solved = Level(3, 2, Pipe(1, 0, 1, 90), Pipe(1, 1, 5, 270));

    // Plays custom level k, with every level unlocked.
    protected void PlayCustom(int k)
    {
        PlayerPrefs.SetInt("CurrentUnLockMaxLevel", 9);
        Do("tap StartCustomGameBtn", "wait 1", "tap LevelItem(Clone)#" + k);
    }

    protected static ItemNew Cell(int col, int raw) => GamePanel.It.ItemCompute.Items[col, raw];
}
