// Stand-in for Unity's Debug (UnityEngine engine stand-in): prints to stderr and raises Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);

        public static void LogWarning(object message) => Write(message, LogType.Warning);

        /// <summary>
        /// The context object is ignored here; Unity uses it to highlight that object in the
        /// editor.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);

        public static void LogError(object message) => Write(message, LogType.Error);

        public static void LogError(object message, Object context) => Write(message, LogType.Error);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            string condition = $"{exception.GetType().Name}: {exception.Message}";
            Console.Error.WriteLine($"[Exception] {condition}\n{exception.StackTrace}");
            Application.RaiseLog(condition, exception.StackTrace ?? string.Empty, LogType.Exception);
        }

        /// <summary>
        /// Empty here, whereas Unity's Debug.Break pauses the editor.
        /// </summary>
        public static void Break()
        {
        }

        private static void Write(object message, LogType type)
        {
            string condition = message?.ToString() ?? "Null";
            Console.Error.WriteLine(type == LogType.Log ? condition : $"[{type}] {condition}");
            Application.RaiseLog(condition, new StackTrace(2, false).ToString(), type);
        }
    }
}
