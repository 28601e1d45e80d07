// Stand-in for the Unity engine: UnityEngine.QualitySettings (plain: holds the quality levels, their pipeline assets and the values set).
using System.IO;
using System.Text.Json;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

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

        // The project's settings file, as Unity's ProjectSettings/QualitySettings.asset: m_QualitySettings {name, customRenderPipeline} and m_CurrentQuality.
        internal static void Load(string file)
        {
            if (!File.Exists(file)) { Configure(null, null); return; }
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
            {
                var levels = new System.Collections.Generic.List<JsonElement>(doc.RootElement.GetProperty("m_QualitySettings").EnumerateArray());
                Configure(levels.ConvertAll(l => l.GetProperty("name").GetString()).ToArray(), levels.ConvertAll(l =>
                {
                    var asset = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
                    asset.name = l.GetProperty("name").GetString();
                    JsonUtility.FromJsonOverwrite(l.GetProperty("customRenderPipeline").GetRawText(), asset);
                    return (RenderPipelineAsset)asset;
                }).ToArray(), doc.RootElement.GetProperty("m_CurrentQuality").GetInt32());
            }
        }
    }
}
