// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): Input, Time, Debug,
// Application, Resources, TextAsset, SceneManager and the script attributes. Not Unity's code; written
// from the scripts' calls. Input and time are fed by Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The keys the scripts read (Unity's codes).</summary>
    public enum KeyCode
    {
        Space = 32,
        A = 97,
        D = 100,
        E = 101,
        Q = 113,
        R = 114
    }

    /// <summary>Keyboard and axes, as the host pressed them; a press shows from the next frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
        private static readonly List<(KeyCode key, bool press)> _queued = new List<(KeyCode, bool)>();
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
        public static float GetAxisRaw(string axisName) => Axes.TryGetValue(axisName, out var value) ? value : 0f;

        internal static void Press(KeyCode key) => _queued.Add((key, true));
        internal static void Release(KeyCode key) => _queued.Add((key, false));

        /// <summary>Presses and releases queued since the last frame take effect.</summary>
        internal static void BeginFrame()
        {
            foreach (var (key, press) in _queued)
            {
                if (press && _held.Add(key)) _down.Add(key);
                else if (!press && _held.Remove(key)) _up.Add(key);
            }
            _queued.Clear();
        }

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
        }

        internal static void Clear()
        {
            _held.Clear();
            _down.Clear();
            _up.Clear();
            _queued.Clear();
            Axes.Clear();
        }
    }

    /// <summary>Simulated time: every frame is one fixed step of Engine.FrameTime.</summary>
    public static class Time
    {
        public static float deltaTime => Engine.FrameTime;
        public static float fixedDeltaTime => Engine.FrameTime;

        /// <summary>Simulated seconds since Engine.Reset().</summary>
        public static float time => (float) Engine.Now;
    }

    /// <summary>Writes to the console.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    /// <summary>The player application.</summary>
    public static class Application
    {
        /// <summary>Seen by the host as Engine.QuitRequested.</summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    /// <summary>A text file of the Resources folder.</summary>
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>Assets by name: prefabs made with Engine.Prefab, files of the Resources folder beside the build.</summary>
    public static class Resources
    {
        private static readonly string[] _extensions = { "", ".csv", ".txt" };

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T).IsAssignableFrom(typeof(GameObject))) return Engine.Prefabs.FirstOrDefault(p => p.name == path) as T;
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            var root = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (var extension in _extensions)
            {
                var file = Path.Combine(root, path + extension);
                if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) } as T;
            }
            return null;
        }
    }

    #region Attributes

    /// <summary>Marks a private field the inspector fills (the host uses Engine.Set).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    #endregion
}

namespace UnityEngine.SceneManagement
{
    /// <summary>A scene of the build.</summary>
    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
    }

    /// <summary>Loads scenes at the end of the frame (Engine.SetScenes, Engine.OnLoad).</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => Engine.ActiveScene;

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.Scenes.Length)
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded: not in the build settings.");
            else Engine.RequestLoad(Engine.Scenes[sceneBuildIndex]);
        }

        public static void LoadScene(string sceneName)
        {
            if (!Engine.Scenes.Contains(sceneName))
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded: not in the build settings.");
            else Engine.RequestLoad(sceneName);
        }
    }
}
