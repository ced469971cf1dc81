// A plain stand-in for the game engine's loop, not the engine itself: frames of 1/30 s that call
// Start, Update and OnGUI, the console that stands in for the mouse, keys and GUI, the log, the
// application's folders and the scene reload.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine.Networking;
using UnityStandardAssets.CrossPlatformInput;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static List<Object> destroying = new List<Object>();
        internal static bool reload;
        internal static string pressed;
        static readonly List<string> gui = new List<string>();
        static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static Action builder;
        static string shown;
        static int waitFrames;
        static bool quit;

        // Builds the scene, and builds it again whenever SceneManager.LoadScene asks for it.
        public static void Load(Action buildScene)
        {
            builder = buildScene;
            Clear();
            lines.Clear();
            waitFrames = 0;
            shown = null;
            CrossPlatformInputManager.axes.Clear();
            builder();
        }

        // The interactive program: lines from standard input drive about 30 frames a second.
        public static void Run(Action buildScene)
        {
            Load(buildScene);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
                lines.Enqueue("quit");
            }) { IsBackground = true }.Start();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!quit)
            {
                Step(1);
                double ahead = Time.time * 1000 - clock.Elapsed.TotalMilliseconds;
                if (ahead > 0) Thread.Sleep((int)ahead);
            }
            Clear();
        }

        // A console line, as if typed.
        public static void Enter(string line)
        {
            lines.Enqueue(line);
        }

        // Takes an object and its children out of the scene: it becomes a prefab.
        public static GameObject Prefab(GameObject g)
        {
            g.prefab = true;
            return g;
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        static void Frame()
        {
            ReadLine();
            Time.time += Time.deltaTime;
            NetworkManager.Poll();
            var behaviours = new List<MonoBehaviour>();
            foreach (GameObject g in GameObject.all.ToArray())
            {
                if (g.live && g.activeInHierarchy)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour m) behaviours.Add(m);
                    }
                }
            }
            foreach (MonoBehaviour m in behaviours)
            {
                if (!m.started && Running(m))
                {
                    m.started = true;
                    Call(m, "Start");
                }
            }
            foreach (MonoBehaviour m in behaviours)
            {
                if (Running(m)) Call(m, "Update");
            }
            gui.Clear();
            foreach (MonoBehaviour m in behaviours)
            {
                if (Running(m)) Call(m, "OnGUI");
            }
            string now = "GUI: " + string.Join(" ", gui);
            if (now != shown) Console.WriteLine(shown = now);
            pressed = null;
            CrossPlatformInputManager.pressed = null;
            Input.mouseDown = false;
            if (destroying.Count > 0)
            {
                // A destroyed mesh holds nothing to release here.
                foreach (Object o in destroying.ToArray()) if (!(o is Mesh)) Remove(o as GameObject ?? ((Component)o).gameObject);
                destroying.Clear();
                Collider.all.RemoveAll(c => c.gameObject.destroyed);
            }
            if (reload)
            {
                reload = false;
                Clear();
                builder();
            }
        }

        static bool Running(MonoBehaviour m)
        {
            return m.gameObject.live && m.gameObject.activeInHierarchy;
        }

        static void ReadLine()
        {
            if (waitFrames > 0)
            {
                waitFrames--;
                return;
            }
            if (!lines.TryDequeue(out string line) || line.Trim() == "") return;
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (w[0])
            {
                case "click":
                    Input.mousePosition = new Vector3(Number(w[1]), Number(w[2]), 0);
                    Input.mouseDown = true;
                    break;
                case "axis":
                    CrossPlatformInputManager.axes[w[1]] = Number(w[2]);
                    break;
                case "press":
                    CrossPlatformInputManager.pressed = w[1];
                    break;
                case "wait":
                    waitFrames = (int)(Number(w[1]) / Time.deltaTime);
                    break;
                case "quit":
                    quit = true;
                    break;
                default:
                    pressed = line.Trim();
                    break;
            }
        }

        static float Number(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        // Takes every object of the scene out at once.
        static void Clear()
        {
            foreach (GameObject g in GameObject.all.ToArray()) Remove(g);
            GameObject.all.Clear();
            Collider.all.Clear();
            destroying.Clear();
        }

        static void Remove(GameObject g)
        {
            if (g.destroyed) return;
            g.destroyed = true;
            GameObject.all.Remove(g);
            foreach (Transform child in g.transform.children.ToArray()) Remove(child.gameObject);
            foreach (Component c in g.components) c.Destroyed();
        }

        internal static void Call(MonoBehaviour m, string name)
        {
            if (!methods.TryGetValue((m.GetType(), name), out MethodInfo method))
            {
                for (Type t = m.GetType(); method == null && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(m.GetType(), name)] = method;
            }
            try
            {
                method?.Invoke(m, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }

        internal static void Show(string text)
        {
            gui.Add(text);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Always exactly 1/30 in this stub, however long a frame really takes, unlike Unity, where
        /// deltaTime is the measured time of the last frame.
        /// </summary>
        public static float deltaTime { get { return 1f / 30; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android
    }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, unlike Unity, which reports the platform the player actually
        /// runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static string persistentDataPath
        {
            get
            {
                // Taken from PERSISTENT_DATA_PATH or a save folder under the working directory,
                // and created on each read, whereas Unity picks a per-application folder itself.
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "save");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath { get { return Directory.GetCurrentDirectory(); } }
    }

    public enum TouchPhase
    {
        Ended
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        internal static bool mouseDown;

        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// No touches ever arrive in this stub, unlike Unity on touch devices.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }

        public static bool GetMouseButtonDown(int button)
        {
            // Only button 0 can report a press, and only in the frame a console click line was
            // read, while in Unity any mouse button can.
            return button == 0 && mouseDown;
        }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text)
        {
            EngineLoop.Show(text);
        }

        /// <summary>
        /// The position is ignored: a button counts as pressed when its text equals the typed
        /// console line, while Unity's GUI.Button returns true when its rectangle is clicked.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            EngineLoop.Show("[" + text + "]");
            return text == EngineLoop.pressed;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene is built again at the end of the frame.
        public static void LoadScene(string sceneName)
        {
            // The name is ignored and the builder given to Load runs again, whereas Unity loads
            // the scene the name refers to.
            EngineLoop.reload = true;
        }
    }
}

namespace UnityStandardAssets.CrossPlatformInput
{
    // A plain stand-in for the input assets: axes and buttons set from the console.
    public static class CrossPlatformInputManager
    {
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static string pressed;

        public static float GetAxis(string name)
        {
            return axes.TryGetValue(name, out float value) ? value : 0;
        }

        public static bool GetButtonDown(string name)
        {
            return name == pressed;
        }
    }
}
