// Stand-in for the Unity engine: UnityEngine.UI.Graphic, MaskableGraphic, Image and RawImage (the members the game's scripts use).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Nothing is drawn: a graphic keeps its colour and settings; Ui reads them to list the screen and to find what a click hits.
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        Color graphicColor = Color.white;
        public virtual Color color { get => graphicColor; set => graphicColor = value; }
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
