/*
 * Holds per-scene settings for the "Game_istiklal3d" track and two static helpers that find those
 * settings themselves. Menu moves a camera back and up from a given position and widens its field
 * of view in portrait mode, but only when the camera carries an enabled component. TrySimit
 * searches the root object's scene for exactly one enabled component that has a prefab,
 * instantiates that prefab under the root, scales it and seats it on the base of the root's
 * BoxCollider, then resizes the collider to the model. Each helper returns false on a failed
 * condition, and after instantiating, TrySimit destroys the clone on failure.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>One opt-in scene behaviour: portrait menu shot plus a saved world Simit prefab.</summary>
[DisallowMultipleComponent]
public sealed class KA10IstiklalRefineV1 : MonoBehaviour
{
    public bool portraitMenu = true;
    [Range(60, 95)] public float portraitFov = 80;
    [Range(0, 5)] public float portraitBack = 2.3f;
    [Range(0, 2)] public float portraitUp = 0.45f;
    public GameObject simitPrefab;
    public bool simitObstacleVisual = true;

    internal static bool IsTrack(Scene scene) { return scene.IsValid() && scene.name == "Game_istiklal3d"; }

    public static bool Menu(Camera camera, Vector3 original, bool landscape)
    {
        if (camera == null || landscape || camera.orthographic || !IsTrack(camera.gameObject.scene)) return false;
        var refine = camera.GetComponent<KA10IstiklalRefineV1>();
        if (refine == null || !refine.enabled || !refine.portraitMenu) return false;
        // The floors mean inspector values can only push further: the defaults become 2.7 back,
        // 0.55 up and a field of view of 84. The offsets follow world axes, not the camera's own
        // axes.
        camera.transform.position = original + Vector3.up * Mathf.Max(.55f, refine.portraitUp) -
            Vector3.forward * Mathf.Max(2.7f, refine.portraitBack);
        camera.fieldOfView = Mathf.Max(84, refine.portraitFov);
        return true;
    }

    public static bool TrySimit(GameObject root)
    {
        if (root == null || !IsTrack(root.scene)) return false;
        KA10IstiklalRefineV1 settings = null;
        var scene = root.scene;
        if (!IsTrack(scene)) return false;
        foreach (var parent in scene.GetRootGameObjects())
            foreach (var candidate in parent.GetComponentsInChildren<KA10IstiklalRefineV1>(true))
            {
                if (!candidate.enabled || !candidate.simitObstacleVisual || candidate.simitPrefab == null) continue;
                // A second qualifying component anywhere in the scene aborts the whole call.
                if (settings != null && settings != candidate)
                { Debug.LogWarning("[KA10 Simit V2] Birden fazla gorsel ayari; eski model korunuyor."); return false; }
                settings = candidate;
            }
        if (settings == null) { Debug.LogWarning("[KA10 Simit V2] Sahne ayari veya prefab eksik; eski model korunuyor."); return false; }

        var obstacle = root.GetComponent<BoxCollider>();
        if (obstacle == null) { Debug.LogWarning("[KA10 Simit V2] Engel collider yok."); return false; }

        // Passing false places the prefab's local pose relative to the root.
        var clone = Object.Instantiate(settings.simitPrefab, root.transform, false);
        clone.name = "KA10_Simit01_ObstacleVisual";
        var renderers = clone.GetComponentsInChildren<MeshRenderer>();
        if (renderers.Length == 0) { Object.Destroy(clone); Debug.LogWarning("[KA10 Simit V2] Model renderer yok."); return false; }

        // Bounds start from the first renderer, so the origin is never included by accident.
        var bounds = renderers[0].bounds;
        foreach (var item in renderers) bounds.Encapsulate(item.bounds);
        var size = bounds.size;
        if (size.x < .001f || size.y < .001f || size.z < .001f) { Object.Destroy(clone); return false; }

        // Keep the Simit's proportions and fit it within 1.72 x 1.95 x 1.85 metres.
        float scale = Mathf.Min(1.95f / size.y, Mathf.Min(1.72f / size.x, 1.85f / size.z));
        if (float.IsNaN(scale) || float.IsInfinity(scale) || scale <= 0) { Object.Destroy(clone); return false; }
        // Multiplying keeps any scale the prefab already has. Example: bounds of 0.5 × 0.3 × 0.5
        // give min(6.5, 3.44, 3.7) = 3.44, so the model becomes 1.72 × 1.03 × 1.72.
        clone.transform.localScale *= scale;

        // Derive placement from world bounds: the model's bottom sits on the collider's base.
        bounds = renderers[0].bounds;
        // Bounds are measured again because scaling changed them.
        foreach (var item in renderers) bounds.Encapsulate(item.bounds);
        // This is the bottom centre of the collider in world space.
        var landingPoint = root.transform.TransformPoint(
            obstacle.center - new Vector3(0, obstacle.size.y / 2, 0));
        // Shifts the model so that its bottom centre lands on that point.
        clone.transform.position += landingPoint - new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);

        // Fit the collider to the visible model, slightly inset.
        bounds = renderers[0].bounds;
        foreach (var item in renderers) bounds.Encapsulate(item.bounds);
        var visualCenter = root.transform.InverseTransformPoint(bounds.center);
        var visualSize = root.transform.InverseTransformVector(bounds.size);
        // A mirrored or rotated root can give negative components, which Abs removes.
        visualSize = new Vector3(Mathf.Abs(visualSize.x), Mathf.Abs(visualSize.y), Mathf.Abs(visualSize.z));
        obstacle.center = visualCenter;
        // Example: a visible width of 1.72 gives a collider width of 1.66, and every axis keeps at
        // least 0.1.
        obstacle.size = new Vector3(
            Mathf.Max(.1f, visualSize.x - .06f), Mathf.Max(.1f, visualSize.y - .04f), Mathf.Max(.1f, visualSize.z - .06f));
        Debug.Log("[KA10 G1 Simit] gorunen=" + bounds.size.ToString("F2") + " collider=" + obstacle.size.ToString("F2") +
            " bottom=" + bounds.min.y.ToString("F2"), root);
        return true;
    }
}
