// Stand-in for the Unity engine: TMPro (TextMeshPro) text components, font assets, settings and enums (the members the game's scripts use).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
    }
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3 }

    // Nothing is drawn or measured: the text is kept as set (rich-text tags included) with its settings.
    public abstract class TMP_Text : MaskableGraphic
    {
        string m_text = "";
        public virtual string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font { get; set; }
        public virtual Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public float characterSpacing { get; set; }
        public bool richText { get; set; } = true;
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }

        // A text created at run time starts with the project's default font, as TextMesh Pro does.
        internal override void Added() { if (font == null) font = TMP_Settings.defaultFontAsset; base.Added(); }
    }

    public class TextMeshProUGUI : TMP_Text { }

    // World-space text (the coin popups): drawn by a MeshRenderer in Unity, so not part of a canvas.
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text { }

    public class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    // A font asset knows only the characters it is given (serialized m_Characters, or TryAddCharacters):
    // there is no font file here to take glyphs from.
    public class TMP_FontAsset : TMP_Asset
    {
        [SerializeField] string m_Characters = "";

        public bool TryAddCharacters(string characters, bool includeFontFeatures = false)
        {
            if (!string.IsNullOrEmpty(characters)) foreach (char c in characters) if (m_Characters.IndexOf(c) < 0) m_Characters += c;
            return true;
        }

        public bool HasCharacters(string text, out uint[] missingCharacters, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            var missing = new List<uint>();
            if (text != null)
                for (int i = 0; i < text.Length; i++)
                {
                    uint code = char.IsSurrogatePair(text, i) ? (uint)char.ConvertToUtf32(text[i], text[++i]) : text[i];
                    if (code < 0x10000 && char.IsControl((char)code)) continue;
                    if (!m_Characters.Contains(char.ConvertFromUtf32((int)code)) && !missing.Contains(code)) missing.Add(code);
                }
            missingCharacters = missing.ToArray();
            return missing.Count == 0;
        }
    }

    // TextMesh Pro's settings asset, loaded from Resources "TMP Settings" when the project ships one.
    public class TMP_Settings : ScriptableObject
    {
        [SerializeField] TMP_FontAsset m_defaultFontAsset = null;
        static TMP_Settings s_Instance;
        static bool s_Loaded;
        static TMP_Settings instance
        {
            get { if (!s_Loaded) { s_Loaded = true; s_Instance = Resources.Load<TMP_Settings>("TMP Settings"); } return s_Instance; }
        }
        public static TMP_FontAsset defaultFontAsset => instance != null ? instance.m_defaultFontAsset : null;
        internal static void Reset() { s_Instance = null; s_Loaded = false; }
    }
}
