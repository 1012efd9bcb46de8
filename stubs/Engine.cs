// Stand-in for the Unity engine's player loop and services: frames on simulated time, scene
// loads, destroys, input, PlayerPrefs, Resources, audio and the text screen that stands in for
// the renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DG.Tweening;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    // The host's side of the engine: the player and the tests drive it.
    public static class Engine
    {
        public const float Step = 1 / 30f;
        public const float Width = 1080;
        public const float Height = 1920;
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static TextWriter Out = Console.Out;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static double time;
        static int frame;
        static bool building;
        static string pendingScene;
        static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        static readonly List<(AudioSource source, AudioClip clip)> played = new List<(AudioSource, AudioClip)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static Vector2 pointer;
        static TouchPhase? touch;

        public static void Frame()
        {
            frame++;
            time += Step;
            InputPhase();
            var live = behaviours.ToList();
            foreach (var mb in live.Where(mb => mb && mb.awoken && !mb.started && mb.gameObject.activeInHierarchy))
            {
                mb.started = true;
                if (Call(mb, "Start") is IEnumerator routine)
                {
                    mb.StartCoroutine(routine);
                }
            }
            foreach (var mb in live.Where(mb => mb && mb.started && mb.gameObject.activeInHierarchy))
            {
                Call(mb, "Update");
            }
            foreach (var mb in live.Where(mb => mb && mb.gameObject.activeInHierarchy))
            {
                foreach (var c in mb.coroutines.ToList())
                {
                    if (c.frame < frame && time >= c.wakeTime - 1e-6 && mb.coroutines.Contains(c))
                    {
                        StepCoroutine(mb, c);
                    }
                }
            }
            DOTween.Tick();
            Advertisement.Tick();
            foreach (var d in pendingDestroys.Where(d => d.due <= time + 1e-6).ToList())
            {
                pendingDestroys.Remove(d);
                DestroyNow(d.obj);
            }
            behaviours.RemoveAll(mb => !mb);
            if (pendingScene != null)
            {
                BuildScene();
            }
            foreach (var grid in roots.ToList().SelectMany(r => r.GetComponentsInChildren<GridLayoutGroup>(false)))
            {
                grid.Layout();
            }
            foreach (var (source, clip) in played)
            {
                Out.WriteLine($"sound: {(clip ? clip.name : "none")} volume {source.volume:0.##}{(source.loop ? " loop" : "")}");
            }
            played.Clear();
        }

        public static void Run(float seconds)
        {
            for (var i = 0; i < Math.Round(seconds / Step); i++)
            {
                Frame();
            }
        }

        // Pointer input: each call is one frame, as a finger or the mouse gives it.
        public static void Press(Vector2 position)
        {
            pointer = position;
            touch = TouchPhase.Began;
            Frame();
        }

        public static void Move(Vector2 position)
        {
            pointer = position;
            touch = TouchPhase.Moved;
            Frame();
        }

        public static void Release()
        {
            touch = TouchPhase.Ended;
            Frame();
        }

        static void InputPhase()
        {
            Input.mouseDown = touch == TouchPhase.Began;
            Input.touches = touch == null ? new Touch[0] : new[] { new Touch { fingerId = 0, position = pointer, phase = touch.Value } };
            var es = EventSystem.current;
            if (es && es.gameObject.activeInHierarchy)
            {
                Guard(() => es.Pointer(pointer, touch));
            }
            touch = touch == TouchPhase.Ended ? (TouchPhase?)null : touch == null ? null : TouchPhase.Stationary;
        }

        // Drops every object, tween and ad state, for a fresh start.
        public static void Reset()
        {
            foreach (var go in roots.ToList())
            {
                DestroyNow(go);
            }
            behaviours.RemoveAll(mb => !mb);
            pendingDestroys.Clear();
            pendingScene = null;
            played.Clear();
            touch = null;
            time = 0;
            DOTween.Reset();
            Advertisement.Reset();
        }

        public static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
            }
        }

        // Lifecycle methods are found by name, as Unity finds them.
        static object Call(MonoBehaviour mb, string name)
        {
            var key = (mb.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                methods[key] = m;
            }
            object result = null;
            if (m != null)
            {
                Guard(() => result = m.Invoke(mb, null));
            }
            return result;
        }

        internal static void StepCoroutine(MonoBehaviour mb, Coroutine c)
        {
            c.frame = frame;
            var more = false;
            Guard(() => more = c.routine.MoveNext());
            if (!more)
            {
                mb.coroutines.Remove(c);
                return;
            }
            // Only WaitForSeconds delays the routine. Any other yielded value, including a nested
            // IEnumerator or Coroutine, resumes it on the next frame here. Unity instead waits for
            // a yielded coroutine to finish.
            c.wakeTime = c.routine.Current is WaitForSeconds w ? time + w.seconds : time;
        }

        // Awake once, when first active in the hierarchy; deferred while a scene is being built.
        internal static void Wake(GameObject go)
        {
            if (building || !go.activeInHierarchy)
            {
                return;
            }
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(false).ToList())
            {
                if (!mb.awoken && mb && mb.gameObject.activeInHierarchy)
                {
                    mb.awoken = true;
                    Call(mb, "Awake");
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj)
            {
                pendingDestroys.Add((obj, time + t));
            }
        }

        static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                DestroyComponent(c);
                return;
            }
            var go = (GameObject)obj;
            go.transform.Reparent(null);
            roots.Remove(go);
            foreach (var child in go.transform.children.ToList())
            {
                DestroyNow(child.gameObject);
            }
            foreach (var comp in go.components)
            {
                DestroyComponent(comp);
            }
            go.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken)
            {
                Call(mb, "OnDestroy");
                mb.coroutines.Clear();
            }
            c.destroyed = true;
        }

        internal static void LoadScene(string name)
        {
            pendingScene = name;
        }

        static void BuildScene()
        {
            var name = pendingScene;
            pendingScene = null;
            if (!Scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var go in roots.Where(r => !r.kept).ToList())
            {
                DestroyNow(go);
            }
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (var go in roots.ToList())
            {
                Wake(go);
            }
        }

        internal static void Played(AudioSource source, AudioClip clip) => played.Add((source, clip));

        // The renderer's stand-in: the active objects that lie on the screen, as an indented tree.
        public static List<(GameObject go, int depth)> Shown()
        {
            var shown = new List<(GameObject, int)>();
            foreach (var go in roots.ToList())
            {
                Visit(go.transform, 0, shown);
            }
            return shown;
        }

        static void Visit(Transform t, int depth, List<(GameObject, int)> shown)
        {
            if (!t.gameObject.activeSelf || !(t is RectTransform rt) || !OnScreen(rt))
            {
                return;
            }
            shown.Add((t.gameObject, depth));
            foreach (var child in t.children)
            {
                Visit(child, depth + 1, shown);
            }
        }

        static bool OnScreen(RectTransform rt)
        {
            var (c, half) = Rect(rt);
            return c.x + half.x >= 0 && c.x - half.x <= Width && c.y + half.y >= 0 && c.y - half.y <= Height;
        }

        internal static (Vector2 centre, Vector2 half) Rect(RectTransform rt)
        {
            var s = rt.lossyScale;
            return (rt.position, new Vector2(Math.Abs(rt.sizeDelta.x * s.x) / 2, Math.Abs(rt.sizeDelta.y * s.y) / 2));
        }

        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var line in Advertisement.ScreenLines())
            {
                sb.AppendLine(line);
            }
            foreach (var (go, depth) in Shown())
            {
                sb.Append(' ', depth * 2).AppendLine(Describe(go));
            }
            return sb.ToString();
        }

        static string Describe(GameObject go)
        {
            var sb = new StringBuilder(go.name);
            foreach (var c in go.components)
            {
                switch (c)
                {
                    case Text text:
                        sb.Append(" \"").Append(text.text?.Replace("\r", "").Replace("\n", "\\n")).Append('"');
                        break;
                    case InputField field:
                        sb.Append(" \"").Append(field.text).Append('"');
                        break;
                    case Image image when image.sprite:
                        sb.Append(" [").Append(image.sprite.name).Append(']');
                        break;
                    case Toggle toggle:
                        sb.Append(toggle.isOn ? " on" : " off");
                        break;
                    case Slider slider:
                        sb.Append($" value={slider.value:0.##}");
                        break;
                }
                if (c is Selectable s && !s.interactable)
                {
                    sb.Append(" (disabled)");
                }
            }
            var z = Math.Round(go.transform.rotation.eulerAngles.z) % 360;
            if (z != 0)
            {
                sb.Append(" rot=").Append(z);
            }
            var alpha = 1f;
            for (var t = go.transform; t != null; t = t.parent)
            {
                alpha *= t.gameObject.GetComponent<CanvasGroup>()?.alpha ?? 1;
            }
            if (alpha < 1)
            {
                sb.Append($" alpha={alpha:0.##}");
            }
            return sb.ToString();
        }
    }

    public static class Time
    {
        public static float time => (float)Engine.time;
        /// <summary>
        /// Every frame advances simulated time by the fixed Step, so deltaTime is always 1/30 of a
        /// second in this stub. In Unity it is the measured length of the last frame.
        /// </summary>
        public static float deltaTime => Engine.Step;
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static bool mouseDown;
        internal static Touch[] touches = new Touch[0];

        /// <summary>
        /// Only button 0 is ever reported, and only on the frame a press begins. Buttons 1 and 2
        /// always give false in this stub, while Unity reports them from the mouse.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
    }

    public static class Application
    {
        /// <summary>
        /// In this stub this is a plain settable property that starts as null. In Unity it is
        /// read-only and set by the platform.
        /// </summary>
        public static string persistentDataPath { get; set; }
        public static string streamingAssetsPath { get; set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard error with a level prefix, not to the Unity console.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("exception: " + exception);
    }

    // Kept in a file under Application.persistentDataPath, so values last between runs.
    public static class PlayerPrefs
    {
        static string loadedFrom;
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "prefs");
                if (path != loadedFrom)
                {
                    loadedFrom = path;
                    values = new Dictionary<string, object>();
                    if (File.Exists(path))
                    {
                        foreach (var line in File.ReadAllLines(path).Select(l => l.Split('\t')))
                        {
                            values[line[0]] = line[1] == "i" ? int.Parse(line[2]) : (object)float.Parse(line[2], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Every set rewrites the whole prefs file at once. Unity keeps changes in memory until
        /// PlayerPrefs.Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(loadedFrom, values.Select(p => p.Key + "\t" + (p.Value is int ? "i" : "f") + "\t" + FormattableString.Invariant($"{p.Value}")));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
    }

    // Loads from the Resources folder beside the program: clips from path.wav, atlases from path/.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (typeof(T) == typeof(AudioClip) && File.Exists(full + ".wav"))
            {
                var wav = File.ReadAllBytes(full + ".wav");
                var byteRate = BitConverter.ToInt32(wav, 28);
                var data = 12;
                while (Encoding.ASCII.GetString(wav, data, 4) != "data")
                {
                    data += 8 + BitConverter.ToInt32(wav, data + 4);
                }
                return new AudioClip { name = Path.GetFileName(path), length = BitConverter.ToInt32(wav, data + 4) / (float)byteRate } as T;
            }
            if (typeof(T) == typeof(U2D.SpriteAtlas) && Directory.Exists(full))
            {
                return new U2D.SpriteAtlas { folder = full, name = Path.GetFileName(path) } as T;
            }
            // Any other type, or a missing file or folder, gives null in this stub. Unity's
            // Resources.Load loads assets of any type from the Resources folders.
            return null;
        }
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed class Camera : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }

    // The speaker's stand-in: what a source plays is printed at the end of the frame.
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public float spatialBlend;
        public float minDistance = 1;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        public void Play() => Engine.Played(this, clip);
        public void PlayOneShot(AudioClip clip) => Engine.Played(this, clip);
    }

    public static class RectTransformUtility
    {
        // Screen and world coordinates are the same on an overlay canvas.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // The camera argument is ignored and the result is always true. Unity uses the camera
            // to cast a ray on camera-space and world-space canvases, and returns false when that
            // ray misses the rectangle's plane.
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}

namespace UnityEngine.U2D
{
    public sealed class SpriteAtlas : Object
    {
        internal string folder;

        public Sprite GetSprite(string name) =>
            System.IO.File.Exists(System.IO.Path.Combine(folder, name + ".png")) ? new Sprite { name = name } : null;
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object
    {
    }
}
