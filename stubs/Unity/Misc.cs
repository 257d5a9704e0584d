// Stand-in for Unity's small engine services: Debug, Application, Cursor, Screen, LayerMask, Gizmos, RenderSettings,
// the inspector attributes, and the rendering assets (Material, Sprite, Texture, Mesh) that hold values and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every message logged, for the host to read.</summary>
        public static readonly List<string> Messages = new List<string>();
        public static bool Echo = Environment.GetEnvironmentVariable("UNITY_LOG") == "1";
        static void Write(string kind, object m)
        {
            string line = kind + m;
            Messages.Add(line);
            if (Messages.Count > 5000) Messages.RemoveRange(0, 1000);
            if (Echo) Console.Error.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception e) { Host.Errors.Add(e); Write("Exception: ", e); }
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
    }

    public static class Application
    {
        static string s_dataPath;
        /// <summary>A setting: the environment variable UNITY_PERSISTENT_DATA_PATH or the host's choice.</summary>
        public static string persistentDataPath
        {
            get => s_dataPath ??= Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "unity-persistent");
            set => s_dataPath = value;
        }
        /// <summary>
        /// Always true in this stub, while Unity gives false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>Set once a script asked to quit; the host ends its loop.</summary>
        public static bool quitRequested { get; set; }
        /// <summary>
        /// Only sets quitRequested in this stub, while Unity ends the player application.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable, with fixed defaults, in this stub, while Unity's Screen.width and
        /// Screen.height are read-only and report the current window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    [Serializable]
    public struct LayerMask
    {
        static readonly string[] s_names = new string[32];
        static LayerMask() => Reset();
        internal static void Reset()
        {
            Array.Clear(s_names);
            s_names[0] = "Default"; s_names[1] = "TransparentFX"; s_names[2] = "Ignore Raycast"; s_names[4] = "Water"; s_names[5] = "UI";
        }
        /// <summary>Host: names a layer, as the project's tag manager does.</summary>
        public static void SetLayerName(int layer, string name) => s_names[layer] = name;

        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        public static int NameToLayer(string name) => Array.IndexOf(s_names, name);
        public static string LayerToName(int layer) => s_names[layer] ?? "";
        public static int GetMask(params string[] names)
        {
            int m = 0;
            foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Gizmos draw nothing in this stub, unlike Unity, which draws them in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        public Material(Material source) { if (source != null) { name = source.name; color = source.color; foreach (var kv in source.m_colors) m_colors[kv.Key] = kv.Value; } }
        /// <summary>
        /// The shader is ignored in this stub, while Unity builds the material from it.
        /// </summary>
        public Material(Shader shader) { }
        public Material() { }
        public Color color { get; set; } = Color.white;
        public void SetColor(string property, Color value) => m_colors[property] = value;
        public Color GetColor(string property) => m_colors.TryGetValue(property, out var c) ? c : default;
        public void SetFloat(string property, float value) => m_colors[property] = new Color(value, 0, 0, 0);
        public float GetFloat(string property) => m_colors.TryGetValue(property, out var c) ? c.r : 0;
        public void SetInt(string property, int value) => SetFloat(property, value);
        public int GetInt(string property) => (int)GetFloat(property);
        /// <summary>A shader property exists once it was given a value (the host gives the shader's defaults).</summary>
        public bool HasProperty(string property) => m_colors.ContainsKey(property);
    }
    public class Shader : Object { }
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        /// <summary>
        /// Covers the whole texture in this stub, while Unity gives the sprite's own area within
        /// its texture, which may be smaller.
        /// </summary>
        public Rect rect => texture == null ? default : new Rect(0, 0, texture.width, texture.height);
    }
    public class Mesh : Object
    {
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
    }

    #region Attributes
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { }
    /// <summary>
    /// Constructor arguments are dropped in this stub, while Unity keeps them in public fields such
    /// as HeaderAttribute.header and RangeAttribute.min and max.
    /// </summary>
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : PropertyAttribute { public MinAttribute(float min) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class DelayedAttribute : PropertyAttribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class InspectorNameAttribute : Attribute { public InspectorNameAttribute(string displayName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBaseAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
    #endregion
}
