// Stand-in for the Unity engine: UnityEngine.Rendering and UnityEngine.Rendering.Universal (plain: pipeline assets hold settings; nothing is drawn).
using System;
using UnityEngine.StandIn;

// RenderPipelineManager, ScriptableRenderContext, RenderPipelineAsset, GraphicsSettings, ShadowCastingMode, IndexFormat, UniversalRenderPipelineAsset.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public struct ScriptableRenderContext { }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    // The project's pipelines live in its quality levels (QualitySettings.Configure); there is no separate default one.
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.renderPipeline;
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
        internal static void RaiseEndCamera(Camera camera)
        {
            if (endCameraRendering == null) return;
            foreach (Action<ScriptableRenderContext, Camera> handler in endCameraRendering.GetInvocationList())
                Messages.Guard(() => handler(new ScriptableRenderContext(), camera));
        }
        internal static void Reset() { endCameraRendering = null; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    // Field names follow Unity's serialized asset, so a shipped JSON asset fills them.
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] float m_RenderScale = 1f;
        [SerializeField] float m_ShadowDistance = 50f;
        [SerializeField] bool m_SupportsHDR = true;
        [SerializeField] int m_MSAA = 1;
        [SerializeField] bool m_UseAdaptivePerformance = true;

        public float renderScale { get => m_RenderScale; set => m_RenderScale = Mathf.Clamp(value, 0.1f, 2f); }
        public float shadowDistance { get => m_ShadowDistance; set => m_ShadowDistance = Mathf.Max(0f, value); }
        public bool supportsHDR { get => m_SupportsHDR; set => m_SupportsHDR = value; }
        public int msaaSampleCount { get => m_MSAA; set => m_MSAA = value >= 8 ? 8 : value >= 4 ? 4 : value >= 2 ? 2 : 1; }
        public bool useAdaptivePerformance { get => m_UseAdaptivePerformance; set => m_UseAdaptivePerformance = value; }
    }
}
