// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, TextAnchor), only so OnGUI methods compile.
// The player never sends OnGUI: these draw nothing and no button is ever pressed.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public class GUIStyleState { public Color textColor { get; set; } = Color.white; }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { if (other == null) return; fontSize = other.fontSize; alignment = other.alignment; normal.textColor = other.normal.textColor; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public sealed class GUISkin : ScriptableObject { public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter }; }

    public static class GUI
    {
        static GUISkin defaultSkin;
        public static GUISkin skin => defaultSkin ? defaultSkin : defaultSkin = ScriptableObject.CreateInstance<GUISkin>();
        /// <summary>
        /// Empty, so nothing is drawn, unlike Unity.
        /// </summary>
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, string text) { }
        /// <summary>
        /// Always false in this stub, while Unity returns true when the button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
    }

    public sealed class GUILayoutOption { internal GUILayoutOption() { } }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        /// <summary>
        /// Likewise always false, unlike Unity on a click.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }
}
