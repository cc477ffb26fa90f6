// Stand-in for the Unity engine (UnityEngine.Debug, LogType): real, to the console with a level prefix, raising the log events.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Prints messages to the console and hands them to Application.RaiseLog; every context
    /// argument is ignored, whereas Unity links the console entry to that object.
    /// </summary>
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        [ThreadStatic] static bool inLog;

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine("[" + type + "] " + (type == LogType.Exception ? stackTrace : text));
            if (inLog) return;
            inLog = true;
            try { Application.RaiseLog(text, stackTrace ?? "", type); }
            finally { inLog = false; }
        }
    }
}
