// Stand-in for the Unity engine (UnityEngine.Assertions.Assert): real checks that log an assertion failure as Unity does.
namespace UnityEngine.Assertions
{
    /// <summary>
    /// These always run; Unity compiles them out without UNITY_ASSERTIONS.
    /// </summary>
    public static class Assert
    {
        static void Fail(string what, string message) => Debug.LogError("Assertion failed. " + what + (message != null ? "\n" + message : ""));

        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsNotNull(Object value, string message = null) { if (value == null) Fail("Value was Null", message); }
    }
}
