// Stand-in for Unity UI (UnityEngine.UI) and its event system (UnityEngine.EventSystems): components that hold their values; clicking is the host's part.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public sealed class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
    }

    public sealed class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public sealed class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public sealed class GraphicRaycaster : Behaviour { }

    public sealed class Shadow : Behaviour
    {
        public Color effectColor;
        public Vector2 effectDistance;
    }
}

namespace UnityEngine.EventSystems
{
    public sealed class EventSystem : Behaviour { }
    public sealed class StandaloneInputModule : Behaviour { }
}
