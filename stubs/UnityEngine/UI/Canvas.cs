// Stand-in for the Unity engine: UnityEngine.Canvas, CanvasGroup and CanvasRenderer (the members the game's scripts use).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    // Nothing is drawn: a canvas keeps its settings; Ui reads them to order what is on the screen and what a click hits.
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public static void ForceUpdateCanvases() { }
        internal override void Added() { gameObject.UseRectTransform(); base.Added(); }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float groupAlpha = 1f;
        public float alpha { get => groupAlpha; set => groupAlpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component { }
}
