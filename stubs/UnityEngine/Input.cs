// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode (the engine is not rebuilt): the
// state the host sets through Player; the Down / Up flags hold for the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        static bool mouseHeld, mousePressed, mouseReleased;
        static Vector3 mouse;

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return released.Contains(key);
        }

        /// <summary>
        /// Only button 0 is tracked, so button 1 or 2 always gives false in this stub, unlike
        /// Unity, which reports the right and middle buttons too.
        /// </summary>
        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && mousePressed;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && mouseReleased;
        }

        public static int touchCount
        {
            get { return Player.Touches == null ? 0 : Player.Touches.Length; }
        }

        public static Touch[] touches
        {
            get { return Player.Touches == null ? new Touch[0] : (Touch[])Player.Touches.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            return Player.Touches[index];
        }

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                held.Add(key);
            }
            else if (held.Remove(key))
            {
                released.Add(key);
            }
        }

        internal static void SetMouse(Vector3 position, bool down)
        {
            mouse = position;
            mousePressed |= down && !mouseHeld;
            mouseReleased |= !down && mouseHeld;
            mouseHeld = down;
        }

        internal static void EndFrame()
        {
            released.Clear();
            mousePressed = false;
            mouseReleased = false;
        }
    }
}
