// Stand-in for the Unity engine (UnityEngine.Input, KeyCode): plain, no device is read: nothing is pressed, axes are 0, the mouse is at zero;
// a key goes down only where a test presses it (PressKey, standing for the user's key press), and is held in that frame.
namespace UnityEngine
{
    // Unity's values for the keys the game names.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha7 = 55,
        C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, N = 110, Q = 113, R = 114, T = 116, U = 117, V = 118, X = 120, Y = 121, Z = 122,
        Delete = 127, F1 = 282, F5 = 286, LeftShift = 304, LeftControl = 306, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        static KeyCode pressed;
        static int pressedFrame = -1;

        public static Vector3 mousePosition => Vector3.zero;

        // The key is down during the next frame only, as a key press is seen by Unity.
        public static void PressKey(KeyCode key)
        {
            pressed = key;
            pressedFrame = Time.frameCount + 1;
        }

        public static bool GetKey(KeyCode key) => GetKeyDown(key);
        public static bool GetKeyDown(KeyCode key)
        {
            if (Time.frameCount > pressedFrame) pressed = KeyCode.None;
            return key != KeyCode.None && key == pressed && pressedFrame == Time.frameCount;
        }
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
    }
}
