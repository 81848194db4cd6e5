// Stand-in for the Input System package (UnityEngine.InputSystem): a keyboard device that the host presses and releases.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public sealed class Keyboard
    {
        /// <summary>
        /// Unlike the Input System, which gives null without a keyboard, current is never null
        /// here. Only the twelve keys below exist, and Set refuses any other name.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();
        readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>();

        KeyControl Key(string name) => keys.TryGetValue(name, out KeyControl key) ? key : keys[name] = new KeyControl();
        public KeyControl qKey => Key("q");
        public KeyControl eKey => Key("e");
        public KeyControl rKey => Key("r");
        public KeyControl aKey => Key("a");
        public KeyControl dKey => Key("d");
        public KeyControl spaceKey => Key("space");
        public KeyControl leftShiftKey => Key("leftShift");
        public KeyControl enterKey => Key("enter");
        public KeyControl escapeKey => Key("escape");
        public KeyControl backspaceKey => Key("backspace");
        public KeyControl leftArrowKey => Key("leftArrow");
        public KeyControl rightArrowKey => Key("rightArrow");

        /// <summary>The host presses or releases a key by its Input System name, between frames.</summary>
        public bool Set(string name, bool pressed)
        {
            if (GetType().GetProperty(name + "Key") == null) return false;
            KeyControl key = Key(name);
            if (pressed && !key.isPressed) key.downFrame = Host.FrameCount + 1;
            key.isPressed = pressed;
            return true;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class KeyControl
    {
        internal int downFrame = -1;
        public bool isPressed { get; internal set; }
        public bool wasPressedThisFrame => downFrame == Host.FrameCount;
    }
}
