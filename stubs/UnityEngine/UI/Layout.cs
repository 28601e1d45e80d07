// Stand-in for the Unity engine: UnityEngine.UI.AspectRatioFitter, RectMask2D, ScrollRect, Shadow and Outline (the members the game's scripts use).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Plain: keeps its settings; no layout pass runs.
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }
        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }

    // Clips its children to its rectangle: Ui hides texts outside it and lets no click through outside it.
    public class RectMask2D : UIBehaviour { }

    // Plain: keeps its settings; the player has no drag command.
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
    }

    // Plain mesh effects: they keep their settings.
    public abstract class BaseMeshEffect : UIBehaviour { }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
    }
    public class Outline : Shadow { }
}
