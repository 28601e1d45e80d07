// Stand-in for the Unity engine: UnityEngine.RectTransformUtility (the members the game's scripts use), on the rectangles RectTransform lays out.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => rect != null && rect.ScreenRect.Contains(screenPoint);

        // The point in the rectangle's own units, measured from its pivot (as rect.rect is).
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is ignored here; Unity uses it for camera-space canvases.
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Rect screen = rect.ScreenRect, own = rect.rect;
            Vector2 d = screenPoint - (screen.position + Vector2.Scale(screen.size, rect.pivot));
            localPoint = new Vector2(screen.width != 0f ? d.x * own.width / screen.width : d.x, screen.height != 0f ? d.y * own.height / screen.height : d.y);
            return true;
        }

        // Overlay canvases (no camera) are laid out in screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }
    }
}
