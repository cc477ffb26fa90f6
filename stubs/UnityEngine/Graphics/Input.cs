// Stand-in for the Unity engine (UnityEngine.Input, KeyCode): plain, no device is read: nothing is pressed, axes are 0, the mouse is at zero.
namespace UnityEngine
{
    // Unity's values for the keys the game names.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha7 = 55,
        C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, N = 110, Q = 113, R = 114, T = 116, U = 117, V = 118, X = 120, Y = 121, Z = 122,
        Delete = 127, F5 = 286, LeftShift = 304, LeftControl = 306, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;

        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
    }
}
