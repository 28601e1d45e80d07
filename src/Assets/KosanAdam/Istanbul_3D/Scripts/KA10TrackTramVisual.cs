/*
 * Replaces the batched tram meshes under a tram object with an instance of a configured prefab,
 * then fits that instance to the scene's rails and, optionally, to the overhead wire. TryApply is
 * the entry point. It checks the target scene, requires exactly one KA10TrackBinder whose active
 * track matches TrackId, and reads its settings from the KA10TrackTramVisual on that same binder
 * object. It then instantiates and validates the prefab, and only after that disables the original
 * renderers. Sizing goes through ApplyWorldVisualSize when enabled and falls back to
 * AlignVisualToRails, which only shifts the visual vertically; both pick the rail nearest to the
 * visual in the horizontal plane.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Visual override for the nostalgic tram, enabled through the track binder.</summary>
[DisallowMultipleComponent]
public sealed class KA10TrackTramVisual : MonoBehaviour
{
    /// <summary>
    /// Both values are guards: the scene is compared by its full asset path, so a moved or renamed
    /// scene makes every public method here return false.
    /// </summary>
    public const string TrackId="istiklal3d", TargetScene="Assets/KosanAdam/Tracks/istiklal3d/Scenes/Game_istiklal3d.unity";
    /// <summary>
    /// When useMeshy is false TryApply does nothing; railClearanceMeters is the gap left between
    /// the rail top and the bottom of the visual.
    /// </summary>
    public GameObject visualPrefab; public bool useMeshy=true; [Range(0f,.35f)] public float railClearanceMeters=.02f;
    /// <summary>
    /// The Range attributes only limit the inspector; ApplyWorldVisualSize clamps these sizes again
    /// to the same limits, so values set from code cannot go past them.
    /// </summary>
    public bool fitOverheadWire=true; public bool worldSizeEnabled; [Range(1.5f,2.3f)] public float worldWidth=2.12f; [Range(3f,5.5f)] public float worldHeight=4.5f; [Range(4f,6.2f)] public float worldLength=5.7f;

    /// <summary>
    /// Used to reject NaN and infinite bounds, scale factors and shifts before they reach a
    /// transform.
    /// </summary>
    static bool Finite(float x) { return !float.IsNaN(x) && !float.IsInfinity(x); }
    /// <summary>
    /// Unions the world bounds of enabled MeshRenderers on active children, and fails if there are
    /// none or if any axis is non-finite or 1 mm or less, so callers can divide by the size.
    /// </summary>
    static bool VisualBounds(GameObject visual, out Bounds b)
    {
        b=new Bounds(); bool any=false;
        var renderers=visual.GetComponentsInChildren<MeshRenderer>(false);
        for(int i=0;i<renderers.Length;i++) if(renderers[i].enabled)
        {
            if(!any){ b=renderers[i].bounds; any=true; } else b.Encapsulate(renderers[i].bounds);
        }
        return any && Finite(b.size.x) && Finite(b.size.y) && Finite(b.size.z) && b.size.x>.001f && b.size.y>.001f && b.size.z>.001f;
    }
    static MeshRenderer NearestNamed(Scene scene, Vector3 pos, string name)
    {
        // The score is the squared horizontal distance from pos to the renderer's XZ footprint,
        // and zero when pos lies inside it; Y is ignored. Example: pos.x=10, center.x=4,
        // extents.x=2 gives dx=4, and with dz=0 the score is 16. Ties keep the first renderer
        // found, and the result is null when nothing matches.
        MeshRenderer best=null; float score=float.PositiveInfinity; foreach(var root in scene.GetRootGameObjects())
        foreach(var r in root.GetComponentsInChildren<MeshRenderer>(false)) if(r.enabled && r.name==name)
        { var b=r.bounds; float dx=Mathf.Max(0f,Mathf.Abs(pos.x-b.center.x)-b.extents.x), dz=Mathf.Max(0f,Mathf.Abs(pos.z-b.center.z)-b.extents.z); float s=dx*dx+dz*dz; if(s<score){score=s;best=r;} }
        return best;
    }
    /// <summary>
    /// Maps a shared wire mesh to the local Y of its lowest wire point; it is static, so it
    /// persists across instances and scenes, and only successful lookups are stored.
    /// </summary>
    static readonly Dictionary<Mesh,float> wireLocalHeights=new Dictionary<Mesh,float>();

    static bool WireBottom(MeshRenderer wire,out float y)
    {
        y=0f; if(wire==null) return false; var mf=wire.GetComponent<MeshFilter>(); Mesh m=mf!=null?mf.sharedMesh:null; if(m==null) return false;
        float localY;
        if(!wireLocalHeights.TryGetValue(m,out localY))
        {
            localY=float.PositiveInfinity;
            // Vertex data is only available on readable meshes; the other branch accepts a
            // non-readable mesh only when its bounds match fixed values within tolerance.
            if(m.isReadable)
            {
                // Takes the lowest vertex lying within 0.15 of the local X=0 plane and above local
                // Y 3.
                var v=m.vertices; for(int i=0;i<v.Length;i++) if(Mathf.Abs(v[i].x)<=.15f && v[i].y>3f && v[i].y<localY) localY=v[i].y;
            }
            else if(Mathf.Abs(m.bounds.max.y-5.79f)<.02f && Mathf.Abs(m.bounds.size.x-9.42f)<.03f)
            {
                localY=5.136f;
            }
            // A failed lookup is not cached, so the next call tries the mesh again.
            if(!Finite(localY)) return false;
            wireLocalHeights[m]=localY;
        }
        // Converts the cached local height through the wire object's transform, so that object's
        // position, rotation and scale all affect the world Y.
        y=wire.transform.TransformPoint(0f,localY,0f).y;
        return Finite(y);
    }

    public static bool ApplyWorldVisualSize(GameObject visual,Scene scene,KA10TrackTramVisual settings,out bool contact,out Vector3 actual,out float wireY)
    {
        // Every failure path returns with the transform as it was on entry; contact reports
        // whether the final top meets the wire.
        contact=false;actual=Vector3.zero;wireY=0f;Bounds before;
        if(visual==null || settings==null || !settings.worldSizeEnabled || scene.path!=TargetScene || !VisualBounds(visual,out before)) return false;
        float targetWidth=Mathf.Clamp(settings.worldWidth,1.5f,2.3f), targetHeight=Mathf.Clamp(settings.worldHeight,3f,5.5f), targetLength=Mathf.Clamp(settings.worldLength,4f,6.2f);
        var rail=NearestNamed(scene,visual.transform.position,"TramRail_Mesh");
        // Without a rail the current bottom is kept and wire fitting is skipped.
        float railY=rail!=null?rail.bounds.max.y+Mathf.Clamp(settings.railClearanceMeters,0f,.35f):before.min.y;
        if(settings.fitOverheadWire && rail!=null)
        {
            if(WireBottom(NearestNamed(scene,visual.transform.position,"TramWireAndPoles_Mesh"),out wireY))
            {
                float span=wireY-railY;
                // Example: wireY=5.30 and railY=0.82 give span=4.48, which replaces worldHeight; a
                // span outside 3 to 5.5 keeps the clamped worldHeight.
                if(span>=3f && span<=5.5f){ targetHeight=span; contact=true; }
            }
        }
        var oldScale=visual.transform.localScale; var oldPosition=visual.transform.position;
        // Each factor is target over current world size, e.g. width 2.12 over 2.65 gives 0.8.
        var factor=new Vector3(targetWidth/before.size.x,targetHeight/before.size.y,targetLength/before.size.z);
        // Factors outside 0.4 to 3 are rejected before anything has been changed.
        if(!Finite(factor.x) || !Finite(factor.y) || !Finite(factor.z) || factor.x<.4f || factor.y<.4f || factor.z<.4f || factor.x>3f || factor.y>3f || factor.z>3f) { contact=false; return false; }
        visual.transform.localScale=Vector3.Scale(oldScale,factor);
        // Bounds are measured again because scaling about the pivot moves both the centre and the
        // bottom.
        Bounds sized; if(!VisualBounds(visual,out sized)) { visual.transform.localScale=oldScale; contact=false; return false; }
        // Restores the horizontal centre and puts the new bottom on railY.
        var correction=new Vector3(before.center.x-sized.center.x,railY-sized.min.y,before.center.z-sized.center.z);
        if(!Finite(correction.y) || Mathf.Abs(correction.y)>3f) { visual.transform.localScale=oldScale; visual.transform.position=oldPosition; contact=false; return false; }
        visual.transform.position+=correction;
        Bounds after; if(!VisualBounds(visual,out after)) { visual.transform.localScale=oldScale; visual.transform.position=oldPosition; contact=false; return false; }
        actual=after.size;
        // Contact holds only if the final top lies within 2.5 cm of the wire bottom.
        contact=contact && Mathf.Abs(after.max.y-wireY)<.025f;
        return true;
    }

    /// <summary>
    /// Moves the visual vertically only, without scaling, so that its lowest enabled renderer sits
    /// at the nearest rail top plus the clamped clearance. Example: rail top 0.30, clearance 0.02
    /// and bottom 0.10 give a shift of 0.22.
    /// </summary>
    public static bool AlignVisualToRails(GameObject visual, Scene scene, float clearance, out float shift)
    {
        shift = 0f;
        if (visual == null || !scene.IsValid() || scene.path != TargetScene) return false;
        var visualRenderers = visual.GetComponentsInChildren<MeshRenderer>(false).Where(r => r.enabled).ToArray();
        if (visualRenderers.Length == 0) return false;
        float visualBottom = visualRenderers.Min(r => r.bounds.min.y);
        Vector3 pos = visual.transform.position; MeshRenderer rail=null; float score=float.PositiveInfinity;
        foreach(var root in scene.GetRootGameObjects()) foreach(var r in root.GetComponentsInChildren<MeshRenderer>(false)) if(r.enabled && r.gameObject.name=="TramRail_Mesh")
        { var b=r.bounds; float dx=Mathf.Max(0f,Mathf.Abs(pos.x-b.center.x)-b.extents.x),dz=Mathf.Max(0f,Mathf.Abs(pos.z-b.center.z)-b.extents.z),s=dx*dx+dz*dz; if(s<score){score=s;rail=r;} }
        if(rail == null || float.IsNaN(visualBottom) || float.IsInfinity(visualBottom)) return false;
        float desiredY = rail.bounds.max.y + Mathf.Clamp(clearance, 0f, 0.35f);
        shift = desiredY - visualBottom;
        // A shift larger than 2 m is rejected and the visual is not moved.
        if (float.IsNaN(shift) || float.IsInfinity(shift) || Mathf.Abs(shift) > 2f) { shift = 0f; return false; }
        visual.transform.position += Vector3.up * shift;
        return true;
    }

    public static bool TryApply(GameObject tram, Scene scene)
    {
        if (tram == null || !scene.IsValid() || scene.path != TargetScene) return false;
        GameObject visual = null;
        try
        {
            // Binders on inactive objects count too, so a second disabled binder also blocks the
            // swap.
            var binders=scene.GetRootGameObjects().SelectMany(r=>r.GetComponentsInChildren<KA10TrackBinder>(true)).ToArray();
            if(binders.Length!=1 || binders[0].activeTrack==null || binders[0].activeTrack.trackId!=TrackId) return false;
            var settings=binders[0].GetComponent<KA10TrackTramVisual>();
            if(settings==null || !settings.isActiveAndEnabled || !settings.useMeshy || settings.visualPrefab==null) return false;
            // Only direct children of the tram whose name has this prefix are searched, including
            // their inactive renderers; if none exist, no prefab is instantiated.
            MeshRenderer[] originalRenderers = tram.transform.Cast<Transform>().Where(t => t.name.StartsWith("Tram_Batched_", System.StringComparison.Ordinal)).SelectMany(t => t.GetComponentsInChildren<MeshRenderer>(true)).ToArray();
            if (originalRenderers.Length == 0) return false;
            visual = Instantiate(settings.visualPrefab, tram.transform, false);
            visual.name = "KA10_MeshyTram_Visual";
            // With worldPositionStays set to false and a reset local transform, the visual starts
            // at the tram's pivot with unit scale.
            visual.transform.localPosition = Vector3.zero; visual.transform.localRotation = Quaternion.identity; visual.transform.localScale = Vector3.one;
            // The prefab may hold only Transform, MeshFilter and MeshRenderer components; a null
            // entry catches missing scripts. Throwing here sends control to the catch, which
            // removes the instance and leaves the originals enabled.
            if (visual.GetComponentsInChildren<MeshRenderer>(true).Length == 0 || visual.GetComponentsInChildren<Component>(true).Any(c => c == null || !(c is Transform || c is MeshFilter || c is MeshRenderer))) throw new System.InvalidOperationException("Tram visual prefab is not a pure mesh.");
            bool contact; Vector3 actual; float shift=0f;
            // World sizing is tried first when enabled, and rail alignment runs only if it is
            // disabled or fails; if both fail, the visual stays at the prefab base and the swap
            // still goes ahead.
            if(!(settings.worldSizeEnabled && ApplyWorldVisualSize(visual,scene,settings,out contact,out actual,out shift)) && !AlignVisualToRails(visual, scene, settings.railClearanceMeters, out shift))
                Debug.LogWarning("[Istiklal3D Tram] Ray hizasi bulunamadi; onceki prefab tabani korundu.");
            // The originals are disabled only after everything above succeeded.
            foreach (var original in originalRenderers) original.enabled = false;
            return true;
        }
        catch (System.Exception e)
        {
            // Destroy is deferred to the end of the frame, so deactivating first hides the
            // instance at once.
            if(visual != null) { visual.SetActive(false); Destroy(visual); }
            Debug.LogWarning("[Istiklal3D Tram] Legacy visual retained: " + e.Message);
            return false;
        }
    }
}
