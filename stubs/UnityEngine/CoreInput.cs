// Stand-in for UnityEngine.Input, KeyCode, Touch and TouchPhase. There is no keyboard, mouse or screen here:
// the state is what the host or a test sets for the next frame (Host.PressKey, Host.PressMouseButton, Host.AddTouch).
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
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        C = 99,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    /// <summary>
    /// Touch carries only finger, position and phase here. Unity's Touch also has deltaPosition,
    /// tapCount, pressure and other values.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // "Pending" is what the host set for the next frame; "now" and "before" are this frame and the last one.
        internal static HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_KeysBefore = new HashSet<KeyCode>();
        internal static HashSet<int> s_PendingButtons = new HashSet<int>();
        private static HashSet<int> s_Buttons = new HashSet<int>();
        private static HashSet<int> s_ButtonsBefore = new HashSet<int>();
        internal static List<Touch> s_PendingTouches = new List<Touch>();
        private static List<Touch> s_Touches = new List<Touch>();

        internal static void Reset()
        {
            s_PendingKeys.Clear();
            s_Keys.Clear();
            s_KeysBefore.Clear();
            s_PendingButtons.Clear();
            s_Buttons.Clear();
            s_ButtonsBefore.Clear();
            s_PendingTouches.Clear();
            s_Touches.Clear();
        }

        /// <summary>
        /// The pending sets are taken whole and replaced by empty ones. A key, button or touch is
        /// therefore held only in frames for which the host set it again, unlike in Unity, where a
        /// key stays held until it is released.
        /// </summary>
        internal static void BeginFrame()
        {
            s_KeysBefore = s_Keys;
            s_Keys = s_PendingKeys;
            s_PendingKeys = new HashSet<KeyCode>();
            s_ButtonsBefore = s_Buttons;
            s_Buttons = s_PendingButtons;
            s_PendingButtons = new HashSet<int>();
            s_Touches = s_PendingTouches;
            s_PendingTouches = new List<Touch>();
        }

        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);

        public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key) && !s_KeysBefore.Contains(key);

        public static bool GetKeyUp(KeyCode key) => s_KeysBefore.Contains(key) && !s_Keys.Contains(key);

        public static bool GetMouseButton(int button) => s_Buttons.Contains(button);

        public static bool GetMouseButtonUp(int button) => s_ButtonsBefore.Contains(button) && !s_Buttons.Contains(button);

        public static int touchCount => s_Touches.Count;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Count)
            {
                throw new UnityException("Index out of bounds.");
            }
            return s_Touches[index];
        }
    }
}
