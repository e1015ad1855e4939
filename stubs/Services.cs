// Stand-in of the Unity engine (not the engine): logging, PlayerPrefs, assets without art
// (Sprite, Font), silent audio, Camera/Canvas, and the script attributes as plain attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            if (type == LogType.Log) Console.WriteLine(text);
            else Console.WriteLine($"{type}: {text}");
            Application.Log(text, type);
        }
    }

    /// <summary>Kept in a small file (PlayerPrefs.FilePath) so a saved value lasts to the next start.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "dice-reels", "playerprefs.txt");

        /// <summary>Where the prefs live; setting it reloads them from that file.</summary>
        public static string FilePath
        {
            get => filePath;
            set { filePath = value; values = null; }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(filePath))
                    foreach (var line in File.ReadAllLines(filePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
            => Values.TryGetValue("i:" + key, out var v) && int.TryParse(v, out int i) ? i : defaultValue;
        /// <summary>
        /// Ints and strings are stored under separate "i:" and "s:" keys here, so one key can hold
        /// both at once. In Unity a key holds a single value, and the last Set replaces it.
        /// </summary>
        public static void SetInt(string key, int value) => Values["i:" + key] = value.ToString();
        public static string GetString(string key, string defaultValue = "")
            => Values.TryGetValue("s:" + key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values["s:" + key] = value ?? "";
        public static void DeleteKey(string key) { Values.Remove("i:" + key); Values.Remove("s:" + key); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        /// <summary>
        /// Only Save and DeleteAll write the file here. Unity also writes PlayerPrefs to disk when
        /// the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            var lines = new List<string>();
            foreach (var kv in Values) lines.Add(Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value));
            File.WriteAllLines(filePath, lines);
        }
    }

    /// <summary>No art exists: a sprite is a blank placeholder with a name.</summary>
    public sealed class Sprite : Object { }
    public sealed class Font : Object { }

    /// <summary>Plays nothing; only keeps its state.</summary>
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true here until Stop is called. In Unity it turns false once a
        /// non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Camera : Behaviour { }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
    }

    /// <summary>
    /// These attributes drop their arguments here. Unity's versions keep them in fields such as
    /// HeaderAttribute.header and RangeAttribute.min and max.
    /// </summary>
    public class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : PropertyAttribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }
}
