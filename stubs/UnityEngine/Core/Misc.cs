// Stand-in for UnityEngine's Debug, PlayerPrefs, Application, GUI, the inspector attributes and UnityEngine.Events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message, Object context = null) => Console.WriteLine("[log] " + message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("[warning] " + message);
        public static void LogError(object message, Object context = null) => Console.WriteLine("[error] " + message);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for the life of the process, and Save does nothing, while
        /// Unity keeps them in persistent storage across runs.
        /// </summary>
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static void DeleteKey(string key) => values.Remove(key);
        public static void Save() { }
    }

    public static class Application
    {
        /// <summary>
        /// Always true, while Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public sealed class GUIStyle { public int fontSize; }
    public sealed class GUISkin { public GUIStyle label = new GUIStyle(), box = new GUIStyle(); }

    /// <summary>Immediate-mode GUI: the labels and boxes of the current frame are kept for the host to show.</summary>
    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static Color color = Color.white;
        public static List<string> Drawn { get; } = new List<string>();
        internal static void BeginFrame() => Drawn.Clear();
        public static void Label(Rect position, string text) => Drawn.Add(text);
        public static void Box(Rect position, string text) { if (!string.IsNullOrEmpty(text)) Drawn.Add(text); }
        /// <summary>
        /// Has no effect, while Unity draws the texture.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName, fileName; }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }
}
