// Stand-in for the Unity engine: UnityEngine.Material and Shader (plain: a material keeps its property values by name; nothing is drawn).
using System;
using System.Collections.Generic;

// A shader is a name and the property names of its family.
namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        internal readonly HashSet<string> properties;
        internal readonly int renderQueue;

        Shader(string shaderName)
        {
            name = shaderName;
            string n = shaderName;
            if (n.StartsWith("Universal Render Pipeline/", StringComparison.Ordinal))
            {
                properties = new HashSet<string> { "_BaseMap", "_BaseColor", "_Cutoff", "_Surface", "_Blend", "_Cull", "_SrcBlend", "_DstBlend", "_ZWrite", "_QueueOffset", "_MainTex", "_Color" };
                if (n.Contains("Lit") && !n.Contains("Unlit")) properties.UnionWith(new[] { "_Smoothness", "_Metallic", "_MetallicGlossMap", "_SpecColor", "_BumpMap", "_BumpScale", "_EmissionColor", "_EmissionMap", "_ReceiveShadows" });
                if (n.Contains("Particles")) properties.Add("_EmissionColor");
            }
            else if (n == "Standard") properties = new HashSet<string> { "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_GlossMapScale", "_Metallic", "_MetallicGlossMap", "_BumpMap", "_EmissionColor", "_EmissionMap", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite" };
            else if (n == "Sprites/Default") properties = new HashSet<string> { "_MainTex", "_Color", "_RendererColor", "_Flip", "_AlphaTex", "_EnableExternalAlpha", "PixelSnap" };
            else if (n == "Unlit/Color") properties = new HashSet<string> { "_Color" };
            else if (n == "Unlit/Texture") properties = new HashSet<string> { "_MainTex" };
            else properties = new HashSet<string> { "_Color", "_MainTex", "_EmissionColor" };
            renderQueue = n.StartsWith("Sprites/", StringComparison.Ordinal) || n.Contains("Particles") ? 3000 : 2000;
        }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Any non-empty name makes a new shader here. Unity's Shader.Find returns null for a
            // shader it cannot find.
            if (!byName.TryGetValue(name, out Shader s) || !s) byName[name] = s = new Shader(name);
            return s;
        }
    }

    public class Material : Object
    {
        Shader m_Shader;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader) { if (shader == null) throw new ArgumentNullException(nameof(shader), "Cannot create material: shader is null"); m_Shader = shader; name = ""; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            foreach (KeyValuePair<string, object> p in source.values) values[p.Key] = p.Value;
            name = source.name;
        }

        // What CreatePrimitive puts on its renderer.
        static Material defaultMaterial;
        internal static Material Default => defaultMaterial ? defaultMaterial : defaultMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Lit" };

        public Shader shader { get => m_Shader; set { if (value != null) m_Shader = value; } }
        /// <summary>
        /// This is read-only here and fixed by the shader's name. Unity's Material.renderQueue can
        /// also be set, and it defaults to the shader's own queue.
        /// </summary>
        public int renderQueue => m_Shader != null ? m_Shader.renderQueue : 2000;

        // The main colour is the pipeline's _BaseColor where the shader has one, else _Color.
        string MainColor => m_Shader != null && m_Shader.properties.Contains("_BaseColor") ? "_BaseColor" : "_Color";
        public Color color { get => values.TryGetValue(MainColor, out object c) ? (Color)c : Color.white; set => SetColor(MainColor, value); }

        public bool HasProperty(string name) => (m_Shader != null && m_Shader.properties.Contains(name)) || values.ContainsKey(name);
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
    }
}
