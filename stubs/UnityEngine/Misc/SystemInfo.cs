// Stand-in for the Unity engine: UnityEngine.SystemInfo and UnityEngine.Profiling.Profiler (plain: a fixed device, so runs repeat on any machine).
// A mid-range desktop with no real GPU; memory figures come from the .NET heap.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel => "Kosan Adam stand-in player";
        public static string graphicsDeviceName => "Stand-in (no renderer)";
        public static int systemMemorySize => 8192;
        public static int graphicsMemorySize => 2048;
        public static int processorCount => 8;
        public static int graphicsShaderLevel => 45;
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() => System.GC.GetTotalMemory(false);
        public static long GetMonoUsedSizeLong() => System.GC.GetTotalMemory(false);
    }
}
