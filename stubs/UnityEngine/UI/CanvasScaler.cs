// Stand-in for the Unity engine: UnityEngine.UI.CanvasScaler and GraphicRaycaster (plain; a canvas needs an enabled GraphicRaycaster to take clicks).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Plain: the canvas keeps scaleFactor 1, so its units are the screen's pixels (as RectTransform's layout assumes).
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        /// <summary>
        /// Stored only here; Unity rescales the canvas.
        /// </summary>
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }
}
