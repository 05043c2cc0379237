/*
 * Keeps one shared logger that puts the mod name before each message and sends it to the Unity
 * console only when its level passes the current threshold. The two-argument GetLogger must run
 * before the parameterless one, which throws until then. A higher LogLevel lets more through: at
 * INFO (3), Info, Warning and both kinds of Error print, while Debug and Trace are dropped.
 */
using UnityEngine;

namespace soldavex.ValheimMods
{
    public class Logging
    {
        private static Logging _logger = null;

        /// <summary>
        /// Levels rise with verbosity, and a method prints when LogLevel is at or above its own
        /// constant.
        /// </summary>
        public const int TRACE = 5;
        public const int DEBUG = 4;
        public const int INFO = 3;
        public const int WARNING = 2;
        public const int ERROR = 1;
        public const int CRITICAL = 0;

        public int LogLevel { get; set; }
        public string ModName { get; set; }

        private Logging(int level, string name)
        {
            LogLevel = level;
            ModName = name;
        }

        /// <summary>
        /// Creates the instance on the first call only. A later call with another level or name
        /// still gets the first instance, whose LogLevel can be changed through the property.
        /// </summary>
        public static Logging GetLogger(int level, string name)
        {
            if (_logger == null)
                _logger = new Logging(level, name);
            return _logger;
        }

        public static Logging GetLogger()
        {
            if (_logger == null)
                throw new System.NullReferenceException("Logger not initialized");
            return _logger;
        }

        public void Trace(string msg)
        {
            if (LogLevel >= TRACE)
                UnityEngine.Debug.Log(Message(msg));
        }

        public void Debug(string msg)
        {
            if (LogLevel >= DEBUG)
                UnityEngine.Debug.Log(Message(msg));
        }
        public void Info(string msg)
        {
            if (LogLevel >= INFO)
                UnityEngine.Debug.Log(Message(msg));
        }

        public void Warning(string msg)
        {
            if (LogLevel >= WARNING)
                UnityEngine.Debug.LogWarning(Message(msg));
        }

        public void Error(string msg)
        {
            if (LogLevel >= ERROR)
                UnityEngine.Debug.LogWarning(Message(msg));
        }
        public void Error(System.Exception e)
        {
            Error(e, false);
        }
        public void Error(System.Exception e, bool stackTrace)
        {
            if (LogLevel >= ERROR)
            {
                UnityEngine.Debug.LogWarning(Message(e.Message));
                if (stackTrace)
                    UnityEngine.Debug.LogWarning(e.StackTrace);
            }
        }

        /// <summary>
        /// Checks against CRITICAL (0), so it prints at every non-negative LogLevel, and it always
        /// adds the stack trace.
        /// </summary>
        public void Critical(System.Exception e)
        {
            if (LogLevel >= CRITICAL)
            {
                UnityEngine.Debug.LogError(Message(e.Message));
                UnityEngine.Debug.LogError(e.StackTrace);
            }
        }
        private string Message(string msg)
        {
            return $"{ModName}: {msg}";
        }

    }
}
