// Stand-in for the engine's Debug: writes to the console and keeps each line for the host and tests.
using System;
using StandIn;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>A setting of the stand-in: whether this is a development build (false unless the host says so).</summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object _message) { Write(LogType.Log, _message); }
        public static void LogFormat(string _format, params object[] _args) { Write(LogType.Log, string.Format(_format, _args)); }
        public static void LogWarning(object _message) { Write(LogType.Warning, _message); }
        public static void LogWarningFormat(string _format, params object[] _args) { Write(LogType.Warning, string.Format(_format, _args)); }
        public static void LogError(object _message) { Write(LogType.Error, _message); }
        public static void LogErrorFormat(string _format, params object[] _args) { Write(LogType.Error, string.Format(_format, _args)); }
        public static void LogException(Exception _exception) { Write(LogType.Exception, _exception); }

        private static void Write(LogType _type, object _message)
        {
            string text = _message == null ? "Null" : _message.ToString();
            EngineLoop.Record(_type, text);
            if (!EngineLoop.quiet || _type == LogType.Exception)
            {
                Console.WriteLine(_type == LogType.Log ? text : _type + ": " + text);
            }
        }
    }
}
