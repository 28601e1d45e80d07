// Stand-in for the Unity player's screen and pointer on the UI: the texts it shows, top to bottom; a click on a button and a drag on a slider.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    // Clicks go as Unity's event system sends them: a raycast through the canvases at the control's centre, then the UI event.
    public static class Ui
    {
        // What the canvases make of one active object: its draw order and what the canvases and groups above it say.
        sealed class Node
        {
            public GameObject go;
            public bool inCanvas, canvasOn = true, raycaster, blocks = true;
            public int sort, layer, depth;
            public float alpha = 1f;
            public List<Rect> clips = new List<Rect>();
            public Node Below(GameObject child, List<Rect> childClips) => new Node { go = child, inCanvas = inCanvas, canvasOn = canvasOn, raycaster = raycaster, blocks = blocks, sort = sort, layer = layer, alpha = alpha, clips = childClips };
            // Drawn later: higher sorting order, then a later canvas, then later in the hierarchy.
            public bool Over(Node o) => sort != o.sort ? sort > o.sort : layer != o.layer ? layer > o.layer : depth > o.depth;
        }

        public static void Reset() { EventSystem.enabledSystems.Clear(); TMP_Settings.Reset(); }

        static List<Node> Scan()
        {
            var nodes = new List<Node>();
            int layers = 0, depth = 0;
            void Visit(Node n)
            {
                GameObject go = n.go;
                n.depth = depth++;
                nodes.Add(n);
                foreach (Canvas c in go.GetComponents<Canvas>())
                {
                    if (!c.enabled) { n.canvasOn = false; continue; }
                    if (!n.inCanvas || c.overrideSorting) { n.sort = c.sortingOrder; n.layer = layers++; }
                    n.inCanvas = true;
                    n.raycaster = false;
                    foreach (GraphicRaycaster r in go.GetComponents<GraphicRaycaster>()) if (r.enabled) n.raycaster = true;
                }
                foreach (CanvasGroup g in go.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    n.alpha *= g.alpha;
                    n.blocks &= g.blocksRaycasts;
                }
                List<Rect> childClips = n.clips;
                foreach (RectMask2D m in go.GetComponents<RectMask2D>())
                    if (m.enabled && go.transform is RectTransform rt) { childClips = new List<Rect>(childClips) { rt.ScreenRect }; break; }
                foreach (Transform child in go.transform.children.ToArray())
                    if (child.gameObject.activeSelf) Visit(n.Below(child.gameObject, childClips));
            }
            foreach (GameObject root in Engine.AllRoots()) if (root.activeSelf) Visit(new Node { go = root });
            return nodes;
        }

        static Rect ScreenArea => new Rect(0f, 0f, Screen.width, Screen.height);
        static bool Overlaps(Rect a, Rect b) => a.xMax >= b.xMin && a.xMin <= b.xMax && a.yMax >= b.yMin && a.yMin <= b.yMax;

        // On the screen: under enabled canvases only, not faded out by a CanvasGroup, not scaled to nothing, not clipped away.
        static bool Shown(Component c, Node n)
        {
            if (n == null || !n.inCanvas || !n.canvasOn || n.alpha <= 0f || !(c.transform is RectTransform rt)) return false;
            Vector3 s = rt.lossyScale;
            if (s.x == 0f || s.y == 0f) return false;
            Rect r = rt.ScreenRect;
            if (!Overlaps(r, ScreenArea)) return false;
            foreach (Rect clip in n.clips) if (!Overlaps(r, clip)) return false;
            return true;
        }

        static readonly Regex tags = new Regex(@"<(/?[A-Za-z][^<>]*|#[0-9A-Fa-f]{3,8})>");
        static string Strip(string s) => tags.Replace(Regex.Replace(s ?? "", "<br>", "\n", RegexOptions.IgnoreCase), "");
        static string Plain(TMP_Text t) => (t.richText ? Strip(t.text) : t.text ?? "").Trim();

        public static IEnumerable<string> VisibleTexts()
        {
            List<Node> nodes = Scan();
            var list = new List<(string text, Rect rect, Node node)>();
            foreach (Node n in nodes)
                foreach (TMP_Text t in n.go.GetComponents<TMP_Text>())
                {
                    if (!t.enabled || t.color.a <= 0f || !Shown(t, n)) continue;
                    string s = Plain(t);
                    if (s.Length > 0) list.Add((s, t.rectTransform.ScreenRect, n));
                }
            list.Sort((a, b) =>
            {
                if (a.rect.center.y != b.rect.center.y) return b.rect.center.y.CompareTo(a.rect.center.y);
                if (a.rect.center.x != b.rect.center.x) return a.rect.center.x.CompareTo(b.rect.center.x);
                return a.node.Over(b.node) ? -1 : b.node.Over(a.node) ? 1 : 0;
            });
            var texts = new List<string>();
            foreach (var e in list) texts.Add(e.text);
            return texts;
        }

        // Labels and names compare ignoring case (Turkish dotted and dotless i included), surrounding blanks and tags.
        static readonly CompareInfo turkish = Turkish();
        static CompareInfo Turkish() { try { return CultureInfo.GetCultureInfo("tr-TR").CompareInfo; } catch (CultureNotFoundException) { return CultureInfo.InvariantCulture.CompareInfo; } }
        static bool Same(string a, string b)
        {
            a = Strip(a).Trim(); b = Strip(b).Trim();
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase) || turkish.Compare(a, b, CompareOptions.IgnoreCase) == 0;
        }
        static bool NameMatches(GameObject go, string want)
        {
            if (Same(go.name, want)) return true;
            if (want.IndexOf('/') < 0) return false;
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            string w = want.Trim().Trim('/');
            return path.EndsWith("/" + w, StringComparison.OrdinalIgnoreCase) || string.Equals(path, w, StringComparison.OrdinalIgnoreCase);
        }
        static bool LabelMatches(Button b, string want)
        {
            if (NameMatches(b.gameObject, want)) return true;
            foreach (TMP_Text t in b.GetComponentsInChildren<TMP_Text>()) if (t.enabled && Same(t.text, want)) return true;
            return false;
        }

        public static string Click(string text)
        {
            List<Node> nodes = Scan();
            var found = new List<Button>();
            foreach (Node n in nodes)
                foreach (Button b in n.go.GetComponents<Button>())
                    if (b.enabled && Shown(b, n) && LabelMatches(b, text)) found.Add(b);
            if (found.Count == 0) return "no visible button '" + text + "'";
            return Press(found, nodes, text, b => b.Press());
        }

        public static string SetSlider(string name, float value)
        {
            List<Node> nodes = Scan();
            var found = new List<Slider>();
            foreach (Node n in nodes)
                foreach (Slider s in n.go.GetComponents<Slider>())
                    if (s.enabled && Shown(s, n) && NameMatches(s.gameObject, name)) found.Add(s);
            if (found.Count == 0) return "no visible slider '" + name + "'";
            // Sets the value outright through the property. In Unity a drag would move the handle
            // with the pointer and derive the value from its position, so the values in between
            // never occur here.
            return Press(found, nodes, name, s => s.value = value);
        }

        // Top to bottom, the first control the pointer reaches gets the event; else the reason for the first one.
        static string Press<T>(List<T> found, List<Node> nodes, string what, Action<T> act) where T : Selectable
        {
            found.Sort((a, b) => Rt(b).ScreenRect.center.y.CompareTo(Rt(a).ScreenRect.center.y));
            string reason = null;
            foreach (T control in found)
            {
                string why = Reach(control, nodes, what);
                if (why == null)
                {
                    EventSystem.current.SetSelectedGameObject(control.gameObject);
                    Messages.Guard(() => act(control));
                    return null;
                }
                reason ??= why;
            }
            return reason;
        }
        static RectTransform Rt(Component c) => (RectTransform)c.transform;

        // The event system's pointer press at the control's centre: the topmost raycast target under it, then the
        // nearest enabled Selectable from there up takes the press.
        static string Reach(Selectable control, List<Node> nodes, string what)
        {
            if (!control.Interactable()) return "'" + what + "' is not interactable";
            EventSystem es = EventSystem.current;
            if (es == null) return "no EventSystem";
            bool module = false;
            foreach (BaseInputModule m in es.GetComponents<BaseInputModule>()) if (m.isActiveAndEnabled) module = true;
            if (!module) return "the EventSystem has no input module";
            // Only the centre of the control is pressed, while a real pointer could land anywhere
            // inside it. A control whose centre is covered counts as blocked even when the rest of
            // it shows.
            Vector2 p = Rt(control).ScreenRect.center;
            Node hit = null;
            bool noRaycaster = false;
            foreach (Node n in nodes)
            {
                if (!n.inCanvas || !n.canvasOn || !n.blocks) continue;
                foreach (Graphic g in n.go.GetComponents<Graphic>())
                {
                    if (!g.enabled || !g.raycastTarget || !Contains(g, n, p)) continue;
                    if (!n.raycaster) { noRaycaster = true; continue; }
                    if (hit == null || n.Over(hit)) hit = n;
                }
            }
            if (hit == null) return noRaycaster ? "no GraphicRaycaster on the canvas of '" + what + "'" : "nothing to hit at '" + what + "'";
            // The nearest active and enabled Selectable from the hit upwards takes the press.
            // Unity's event system instead hands a click to the nearest object with a
            // pointer-click handler, which need not be a Selectable.
            for (Transform t = hit.go.transform; t != null; t = t.parent)
                foreach (Selectable s in t.gameObject.GetComponents<Selectable>())
                    if (s.isActiveAndEnabled) return s == control ? null : "blocked by " + s.name;
            return "blocked by " + hit.go.name;
        }

        static bool Contains(Graphic g, Node n, Vector2 p)
        {
            if (!(g.transform is RectTransform rt)) return false;
            Vector3 s = rt.lossyScale;
            if (s.x == 0f || s.y == 0f || !rt.ScreenRect.Contains(p)) return false;
            foreach (Rect clip in n.clips) if (!clip.Contains(p)) return false;
            return true;
        }
    }
}
