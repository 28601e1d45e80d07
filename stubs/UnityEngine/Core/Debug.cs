// Stand-in for the Unity engine: UnityEngine.Debug, printing each log line to the player's console as it comes.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// The stub always gives false, while Unity gives true in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static void Log(object message) => Engine.Print(message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Engine.Print("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) { Engine.Errors++; Engine.Print("Error: " + message); }
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) { Engine.Exceptions++; Engine.Print("Exception: " + exception); }
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }
}
