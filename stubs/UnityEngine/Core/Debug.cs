// Stand-in for the Unity engine: the log, written to standard output one line each.
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        static readonly object gate = new object();
        static void Write(string prefix, object message)
        {
            // Unlike Unity, line breaks are escaped, keeping one line each.
            string text = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", "\\n");
            lock (gate) Console.Out.WriteLine(prefix + text);
        }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("[Warning] ", message); }
        public static void LogError(object message) { Write("[Error] ", message); }
        public static void LogException(Exception e) { Write("[Exception] ", e); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    }
}
