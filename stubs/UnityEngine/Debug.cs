// Stand-in for the engine's Debug: the log goes to standard output and to Application.logMessageReceived; drawing is a no-op.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            // Listeners get an empty stack trace; Unity passes one.
            Application.RaiseLog(text, type);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context is ignored; Unity's Console links the message to it.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}
