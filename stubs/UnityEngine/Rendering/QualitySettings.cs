// Stand-in for the Unity engine: UnityEngine.QualitySettings (plain: holds the quality levels, their pipeline assets and the values set).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class QualitySettings
    {
        static string[] levelNames = { "Default" };
        static RenderPipelineAsset[] levelAssets = { null };
        static int current;

        public static string[] names => (string[])levelNames.Clone();
        public static int vSyncCount { get; set; }
        public static float lodBias { get; set; } = 1f;

        // The current level's pipeline; setting it replaces that level's asset for this run, as in a player.
        public static RenderPipelineAsset renderPipeline { get => levelAssets[current]; set => levelAssets[current] = value; }
        public static RenderPipelineAsset GetRenderPipelineAssetAt(int index)
        {
            if (index < 0 || index >= levelAssets.Length) throw new System.IndexOutOfRangeException("Index out of range");
            return levelAssets[index];
        }

        // The project's quality levels (its settings data calls this); the player starts at currentLevel, by default the last one.
        internal static void Configure(string[] names, RenderPipelineAsset[] assets, int currentLevel = -1)
        {
            levelNames = names != null && names.Length > 0 ? (string[])names.Clone() : new[] { "Default" };
            levelAssets = new RenderPipelineAsset[levelNames.Length];
            if (assets != null) System.Array.Copy(assets, levelAssets, Mathf.Min(assets.Length, levelAssets.Length));
            current = currentLevel >= 0 && currentLevel < levelNames.Length ? currentLevel : levelNames.Length - 1;
        }
    }
}
