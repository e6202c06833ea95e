// Stand-in for the Unity engine's player loop, its static services (time, screen, input, log,
// application paths, PlayerPrefs, resources) and its Camera. Engine.Frame() is one frame: Start on new
// behaviours, Update on every live and active one, coroutines stepped, deferred destroys done.
// The host (the runner or a test) sets the input state between frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Live game objects, for the host to show.</summary>
        public static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed);

        /// <summary>Forgets every object, for a fresh start in the same process.</summary>
        public static void Reset()
        {
            objects.Clear(); behaviours.Clear(); pendingDestroy.Clear(); coroutines.Clear();
            Input.Reset();
            PlayerPrefs.Forget();
            Time.time = 0;
        }

        public static void Frame()
        {
            Input.BeginFrame();
            foreach (var mb in Live().Where(b => !b.started).ToList())
            {
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (var mb in Live().Where(b => b.started).ToList()) Call(mb, "Update");
            foreach (var co in coroutines.ToList()) Step(co);
            coroutines.RemoveAll(c => c.done);
            foreach (var o in pendingDestroy.ToList()) Kill(o);
            pendingDestroy.Clear();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            Input.EndFrame();
            Time.time += Time.deltaTime;
        }

        static IEnumerable<MonoBehaviour> Live() =>
            behaviours.Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy);

        static void Call(MonoBehaviour mb, string method)
        {
            var m = mb.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || m.GetParameters().Length != 0) return;
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static void Kill(Object o)
        {
            o.destroyed = true;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform) Kill(child.gameObject);
                go.transform.SetParent(null, true);
                foreach (var c in go.components) c.destroyed = true;
            }
        }

        internal static Coroutine Start(IEnumerator routine)
        {
            var co = new Coroutine();
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        /// <summary>Runs a coroutine on to its next wait; an async operation holds it until done.</summary>
        static void Step(Coroutine co)
        {
            try
            {
                while (co.stack.Count > 0)
                {
                    var top = co.stack.Peek();
                    if (top.Current is AsyncOperation op && !op.isDone) return;
                    if (!top.MoveNext()) { co.stack.Pop(); continue; }
                    if (top.Current is IEnumerator inner) { co.stack.Push(inner); continue; }
                    if (!(top.Current is AsyncOperation)) return;
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            co.done = true;
        }
    }

    public static class Time
    {
        public static float deltaTime = 1f / 30;
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 800;
    }

    public static class Debug
    {
        /// <summary>Everything logged, for the host to show or check.</summary>
        public static readonly List<string> Messages = new List<string>();
        static void Write(string kind, object message)
        {
            Messages.Add(kind + message);
            Console.Error.WriteLine(kind + message);
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogException(Exception e) => Write("Exception: ", e);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>Set by UNITY_PERSISTENT_DATA_PATH, else a folder in the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "outline-editor");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The browser is a host program: the address is printed.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    /// <summary>Kept in a file in persistentDataPath, so values last between runs.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2))
                            .ToDictionary(kv => Uri.UnescapeDataString(kv[0]), kv => Uri.UnescapeDataString(kv[1]))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        /// <summary>A fresh start reads the file again, as a new run does.</summary>
        internal static void Forget() => values = null;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString();
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => File.WriteAllLines(FilePath,
            Values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
    }

    public static class Resources
    {
        /// <summary>Loads an image from the Resources folder beside the program.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path + ".png");
            if (systemTypeInstance != typeof(Texture2D) || !File.Exists(file)) return null;
            var texture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
            return ImageConversion.LoadImage(texture, File.ReadAllBytes(file)) ? texture : null;
        }
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        /// <summary>A perspective camera looking along +z from its position, with no rotation.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Tan(fieldOfView * Mathf.PI / 360);
            float aspect = (float)Screen.width / Screen.height;
            var dir = new Vector3((2 * pos.x / Screen.width - 1) * tan * aspect, (2 * pos.y / Screen.height - 1) * tan, 1);
            return new Ray(transform.position, dir);
        }
    }
}
