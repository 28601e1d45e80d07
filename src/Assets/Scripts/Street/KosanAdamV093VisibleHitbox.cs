/*
 * Fits this object's BoxCollider to the combined world bounds of its enabled child renderers, pads
 * it by the margins and makes it a trigger. If there is no such renderer, the box is disabled
 * rather than left at its authored size.
 */
using UnityEngine;

/// <summary>Fits the obstacle's trigger collider to its visible 3D art.</summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV093VisibleHitbox : MonoBehaviour
{
    [Range(0f, .25f)] public float marginX = .08f;
    [Range(0f, .25f)] public float marginY = .04f;
    [Range(0f, .4f)] public float marginZ = .12f;

    public void FitToVisibleArt()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        Renderer[] renderers = GetComponentsInChildren<Renderer>(false);
        Bounds combined = new Bounds();
        bool any = false;
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer r = renderers[i];
            // Skips a renderer on this same transform, so only child art shapes the box.
            if (r == null || !r.enabled || r.transform == transform) continue;
            if (!any) { combined = r.bounds; any = true; }
            else combined.Encapsulate(r.bounds);
        }
        if (!any)
        {
            // Never fall back to the authored legacy collider.
            box.enabled = false;
            Debug.LogWarning("V093: Obstacle has no visible art; trigger disabled: " + name, this);
            return;
        }
        Vector3 s = transform.lossyScale;
        float sx = Mathf.Max(.001f, Mathf.Abs(s.x));
        float sy = Mathf.Max(.001f, Mathf.Abs(s.y));
        float sz = Mathf.Max(.001f, Mathf.Abs(s.z));
        Vector3 size = combined.size;
        // Width grows by twice marginX but is capped at 1.65 world units. Height is never under
        // .25 and depth never under .3.
        size.x = Mathf.Min(size.x + marginX * 2f, 1.65f); // never bleed into both adjacent lanes
        size.y = Mathf.Max(.25f, size.y + marginY * 2f);
        size.z = Mathf.Max(.3f, size.z + marginZ * 2f);
        box.center = transform.InverseTransformPoint(combined.center);
        // Bounds are in world units, so each axis is divided by the absolute lossyScale to get
        // local size. For example, width 1.2 at scale 2 becomes .6. The .001 floor avoids division
        // by zero.
        box.size = new Vector3(size.x / sx, size.y / sy, size.z / sz);
        box.isTrigger = true;
        box.enabled = true;
    }
}
