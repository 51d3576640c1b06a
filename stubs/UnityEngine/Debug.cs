// Plain stand-in for Unity's Debug: the log goes to this process's console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        /// <summary>
        /// Context is ignored here; Unity links the message to it.
        /// </summary>
        public static void LogError(object message, Object context)
        {
            LogError(message);
        }
    }
}
