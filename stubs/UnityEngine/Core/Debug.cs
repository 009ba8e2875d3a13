// Stand-in for Unity's UnityEngine.Debug (engine not available here): log lines written to EngineLoop.LogWriter
// (standard error by default) and passed to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            EngineLoop.ExceptionCount++;
            Write(LogType.Exception, exception, context);
        }

        static void Write(LogType type, object message, Object context)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            try
            {
                var w = EngineLoop.LogWriter;
                if (w != null) { w.WriteLine(prefix + text); w.Flush(); }
            }
            catch (ObjectDisposedException) { }
            // Context is unused and only exceptions get a stack trace here, whereas Unity links
            // context in the Editor and by default traces every log type.
            string stack = message is Exception ex ? ex.StackTrace ?? "" : "";
            Application.RaiseLog(text, stack, type);
        }
    }
}
