// Stand-in for Unity's rendering types (Renderer, Material, Shader, LineRenderer, TextMesh, Camera, Light, Animator, Canvas, CanvasGroup, textures, fonts, BlendMode): data only, nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum LightType { Directional, Point }
    public enum TextAnchor { MiddleCenter }
    public enum TextAlignment { Center }
    public enum FontStyle { Normal, Bold }
    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Unlike Unity, which gives null when no shader of that name exists, this stub always
        /// returns a new Shader with the given name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(Shader shader) { name = shader ? shader.name : "Material"; }
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; }
        public void EnableKeyword(string keyword) => properties[keyword] = true;
        public void DisableKeyword(string keyword) => properties[keyword] = false;
        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetFloat(string property, float value) => properties[property] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Unity's material getter gives the renderer its own copy of the shared material. This
        /// stub makes no copy: it returns sharedMaterial itself, so changes reach every holder. It
        /// creates a Standard material only when none is set.
        /// </summary>
        public Material material { get => sharedMaterial ??= new Material(Shader.Find("Standard")); set => sharedMaterial = value; }
    }

    public sealed class MeshRenderer : Renderer { }
    internal sealed class MeshFilter : Component { }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public bool useWorldSpace = true, loop;
        public float startWidth, endWidth;
        public int numCapVertices, numCornerVertices;
        public Color startColor, endColor;
        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetPositions(Vector3[] values) { positionCount = values.Length; values.CopyTo(positions, 0); }
    }

    public sealed class TextMesh : Component
    {
        public string text;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public int fontSize;
        public float characterSize = 1f;
        public Color color = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        public Color backgroundColor;
        public float fieldOfView = 60f, orthographicSize = 5f;
        public bool orthographic;
        public static Camera main => Host.LiveComponents<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
    }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class Animator : Behaviour
    {
        /// <summary>
        /// Unlike Unity's fixed parameter hash, this uses string.GetHashCode, which .NET may vary
        /// between runs. The setters below ignore every call.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();
        public void SetTrigger(int id) { }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { }
        public void SetBool(int id, bool value) { }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public class Texture : Object { }
    public sealed class Texture2D : Texture
    {
        public static Texture2D whiteTexture { get; } = new Texture2D { name = "white" };
    }
    public sealed class Sprite : Object { }
    public sealed class Font : Object { }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public static class RenderSettings
    {
        public static Color ambientLight;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920, unlike Unity, which reports the real screen width.
        /// </summary>
        public static int width => 1920;
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}
