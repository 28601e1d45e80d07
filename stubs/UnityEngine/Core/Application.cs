// Stand-in for the Unity engine: UnityEngine.Application and Screen, as the player's platform (a Linux player unless set) on one portrait screen.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isFocused { get; internal set; } = true;
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
        public static string version => "1.0.0";
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability => Networking.UnityWebRequest.webFolder == null ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        public static event Action quitting;
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0 && levelIndex < Engine.BuildScenes.Length;
        public static bool CanStreamedLevelBeLoaded(string levelName) => Array.Exists(Engine.BuildScenes, p => p == levelName || System.IO.Path.GetFileNameWithoutExtension(p) == levelName);
        /// <summary>
        /// The stub only prints the URL to the console, where Unity opens it with the platform's
        /// browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Engine.Print("URL: " + url);
        public static void Quit() => Engine.Quit();
        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void Reset() { quitting = null; isFocused = true; targetFrameRate = -1; }
    }

    public struct RefreshRate { public double value; }
    public struct Resolution { public int width, height; public RefreshRate refreshRateRatio; public override string ToString() => width + " x " + height; }

    public static class Screen
    {
        /// <summary>
        /// Width, height, dpi and refresh rate are fixed values here, while Unity reports the
        /// device's real screen.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 420f;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { value = 60d } };
    }
}
