/*
 * One physics tick of input used for recording and replay; the default value has move 0 and every
 * flag false.
 */
using System;

namespace EchoPlatformer
{
    [Serializable]
    public struct InputFrame
    {
        public float move;
        public bool jumpPressed;
        public bool jumpHeld;
        public bool neutral;
        public InputFrame(float move, bool jumpPressed, bool jumpHeld, bool neutral)
        { this.move = move; this.jumpPressed = jumpPressed; this.jumpHeld = jumpHeld; this.neutral = neutral; }
    }
}
