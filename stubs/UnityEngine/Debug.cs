// Stand-in for UnityEngine.Debug and its logger: messages go to the console and to
// Application.logMessageReceived, where the player program and the tests can read them. With the
// logger switched off nothing the game logs goes out, but an exception that escapes a script is
// still reported by the engine (LogUncaught).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        sealed class Logger : ILogger
        {
            public bool logEnabled { get; set; } = true;
        }

        public static ILogger unityLogger { get; } = new Logger();
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (!unityLogger.logEnabled)
                return;
            LogUncaught(exception);
        }

        // An exception that escaped a script (a message method, a coroutine, a tween callback) is
        // reported by the engine itself, also when the game has switched its own logging off.
        internal static void LogUncaught(Exception exception)
        {
            Console.Error.WriteLine(exception);
            Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        static void Write(LogType type, object message, Object context)
        {
            if (!unityLogger.logEnabled)
                return;
            string text = message?.ToString() ?? "Null";
            if (type == LogType.Log)
                Console.WriteLine(text);
            else
                Console.Error.WriteLine(type + ": " + text);
            Application.RaiseLog(text, "", type);
        }
    }
}
