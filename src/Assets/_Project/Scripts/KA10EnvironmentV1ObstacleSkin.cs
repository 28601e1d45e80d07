/*
 * Two scanners dress tagged obstacles with prefab visuals and leave their gameplay colliders
 * alone. On a timer, KA10EnvironmentV1ObstacleSkin, or KA10EnvironmentV2EarlySkin using the first
 * one's prefabs and switch, collects objects tagged Obstacle and maps each name to a prefab. Each
 * obstacle with a trigger BoxCollider and mesh renderers gets a collider-free copy as a child
 * named KA10_ENVV1_VISUAL. The source's enabled mesh renderers are then hidden and listed on a
 * KA10EnvironmentV1ObstacleMarker, which turns them back on when the visual is destroyed. The
 * child name acts as the shared processed flag, so neither scanner adds a second visual, and both
 * stop while RA26PerformanceCoreV1.OwnsSkin returns true for the first scanner.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>KA10: corrective V1 hide only; no bridge replacement.</summary>
[DisallowMultipleComponent]
public sealed class KA10EnvironmentV1ObstacleSkin : MonoBehaviour
{
    [Header("Only visual meshes; leave root hitboxes unchanged")]
    public GameObject lowJumpBarrier;
    public GameObject highConstructionBarrier;
    public GameObject cargoCrates;
    public GameObject largeStreetBin;
    /// <summary>
    /// Turned off for good when the Obstacle tag is missing, which also stops the V2 scanner.
    /// </summary>
    public bool enabledSkins = true;
    public float scanInterval = 0.24f;
    float nextScan;

    void Update()
    {
        if (RA26PerformanceCoreV1.OwnsSkin(this)) return;
        if (!enabledSkins || Time.unscaledTime < nextScan) return;
        // Unscaled time keeps slow motion from stretching the scan; intervals under 0.15 s are
        // raised to 0.15.
        nextScan = Time.unscaledTime + Mathf.Max(0.15f, scanInterval);
        GameObject[] obstacles;
        // FindGameObjectsWithTag throws UnityException for an undefined tag; scanning then stops
        // instead of throwing at every interval.
        try { obstacles = GameObject.FindGameObjectsWithTag("Obstacle"); }
        catch (UnityEngine.UnityException) { enabledSkins = false; return; }
        for (int i = 0; i < obstacles.Length; i++)
        {
            GameObject source = obstacles[i];
            // Inactive obstacles and ones that already carry a visual are skipped, so repeated
            // scans never double up.
            if (source == null || !source.activeInHierarchy || source.transform.Find("KA10_ENVV1_VISUAL") != null) continue;
            GameObject prefab = Pick(source.name);
            if (prefab == null) continue;
            BoxCollider root = source.GetComponent<BoxCollider>();
            // Only obstacles whose root BoxCollider is a trigger are dressed; that collider stays
            // as the gameplay hitbox.
            if (root == null || !root.isTrigger) continue;
            MeshRenderer[] meshes = source.GetComponentsInChildren<MeshRenderer>(true);
            if (meshes.Length == 0) continue;
            GameObject visual = Instantiate(prefab, source.transform, false);
            visual.name = "KA10_ENVV1_VISUAL";
            // Parented without keeping world pose and then reset to identity, so the visual sits
            // exactly on the obstacle's origin at its scale.
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            visual.transform.localScale = Vector3.one;
            Collider[] visualColliders = visual.GetComponentsInChildren<Collider>(true);
            // Destroy is deferred to end of frame, so these colliders exist until then; afterwards
            // only the root collider remains.
            for (int c = 0; c < visualColliders.Length; c++) Destroy(visualColliders[c]);
            KA10EnvironmentV1ObstacleMarker marker = visual.AddComponent<KA10EnvironmentV1ObstacleMarker>();
            for (int m = 0; m < meshes.Length; m++)
            {
                MeshRenderer renderer = meshes[m];
                // The list was taken before instantiation, so it holds the source's renderers;
                // already-disabled ones are skipped so the marker re-enables only what this pass
                // hid.
                if (renderer == null || renderer.transform.IsChildOf(visual.transform) || !renderer.enabled) continue;
                marker.previousRenderers.Add(renderer);
                renderer.enabled = false;
            }
        }
    }

    GameObject Pick(string n)
    {
        // Matching is case-insensitive and by substring; exclusion tokens are checked first, so a
        // name holding both GATE and V0934_ALCAK gets no visual.
        string s = n.ToUpperInvariant();
        if (s.Contains("SIMIT") || s.Contains("KESTANE") || s.Contains("TRAM") || s.Contains("YAYA") ||
            s.Contains("GATE") || s.Contains("UNDERPASS") || s.Contains("PEDESTRIAN")) return null;
        // The first matching rule wins; an unassigned prefab field also yields null and the
        // obstacle is skipped.
        if (s.Contains("V0934_ALCAK") || s.Contains("V092F_BARRIER")) return lowJumpBarrier;
        if (s.Contains("V0934_YOL_CALISMASI")) return highConstructionBarrier;
        if (s.Contains("V0934_YUK_KASALARI")) return cargoCrates;
        if (s.Contains("V0934_BUYUK_COP")) return largeStreetBin;
        return null;
    }
}

[DisallowMultipleComponent]
public sealed class KA10EnvironmentV1ObstacleMarker : MonoBehaviour
{
    public List<MeshRenderer> previousRenderers = new List<MeshRenderer>();
    /// <summary>
    /// Runs when the visual or its obstacle is destroyed and re-enables the hidden renderers,
    /// skipping any destroyed meanwhile.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < previousRenderers.Count; i++) if (previousRenderers[i] != null) previousRenderers[i].enabled = true;
    }
}

[DisallowMultipleComponent]
public sealed class KA10EnvironmentV1State : MonoBehaviour
{
    public List<MeshFilter> changedFilters = new List<MeshFilter>();
    public List<Mesh> previousMeshes = new List<Mesh>();
    public List<Renderer> changedRenderers = new List<Renderer>();
    public List<bool> previousEnabled = new List<bool>();
}

/// <summary>
/// Same dressing pass as the V1 scanner, at order -250 so it updates before default-order scripts,
/// with a 0.04 s minimum interval; it idles when originalSkin is missing, inactive or has
/// enabledSkins off.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(-250)]
public sealed class KA10EnvironmentV2EarlySkin : MonoBehaviour
{
    public KA10EnvironmentV1ObstacleSkin originalSkin;
    [Range(0.04f, 0.2f)] public float updateIntervalSeconds = 0.06f;
    float nextScan;
    bool missingTagLogged;

    void Update()
    {
        if (RA26PerformanceCoreV1.OwnsSkin(originalSkin)) return;
        if (originalSkin == null || !originalSkin.enabledSkins || !originalSkin.isActiveAndEnabled) return;
        if (Time.unscaledTime < nextScan) return;
        nextScan = Time.unscaledTime + Mathf.Max(0.04f, updateIntervalSeconds);

        GameObject[] obstacles;
        try { obstacles = GameObject.FindGameObjectsWithTag("Obstacle"); }
        catch (UnityException)
        {
            // A missing tag is logged once and the component disables itself rather than retrying.
            if (!missingTagLogged)
                Debug.LogWarning("[RA V2] Obstacle tag yok; erken gorsel tarama pasif.", this);
            missingTagLogged = true;
            enabled = false;
            return;
        }

        for (int i = 0; i < obstacles.Length; i++)
        {
            GameObject source = obstacles[i];
            if (source == null || !source.activeInHierarchy ||
                source.transform.Find("KA10_ENVV1_VISUAL") != null) continue;
            GameObject prefab = Choose(source.name);
            if (prefab == null) continue;

            BoxCollider gameplayRoot = source.GetComponent<BoxCollider>();
            if (gameplayRoot == null || !gameplayRoot.isTrigger) continue;

            MeshRenderer[] hiddenRenderers = source.GetComponentsInChildren<MeshRenderer>(true);
            if (hiddenRenderers.Length == 0) continue;

            // Gameplay keeps the root collider; collisions are removed from the visual only.
            GameObject visual = Instantiate(prefab, source.transform, false);
            visual.name = "KA10_ENVV1_VISUAL";
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            visual.transform.localScale = Vector3.one;

            Collider[] visualColliders = visual.GetComponentsInChildren<Collider>(true);
            for (int c = 0; c < visualColliders.Length; c++) Destroy(visualColliders[c]);

            KA10EnvironmentV1ObstacleMarker marker = visual.AddComponent<KA10EnvironmentV1ObstacleMarker>();
            for (int m = 0; m < hiddenRenderers.Length; m++)
            {
                MeshRenderer mesh = hiddenRenderers[m];
                if (mesh == null || mesh.transform.IsChildOf(visual.transform) || !mesh.enabled) continue;
                marker.previousRenderers.Add(mesh);
                mesh.enabled = false;
            }
        }
    }

    GameObject Choose(string sourceName)
    {
        string source = sourceName.ToUpperInvariant();
        if (source.Contains("SIMIT") || source.Contains("KESTANE") || source.Contains("TRAM") ||
            source.Contains("YAYA") || source.Contains("GATE") || source.Contains("UNDERPASS") ||
            source.Contains("PEDESTRIAN")) return null;
        // Prefabs are read from originalSkin, so both scanners choose the same visual for a given
        // name.
        if (source.Contains("V0934_ALCAK") || source.Contains("V092F_BARRIER")) return originalSkin.lowJumpBarrier;
        if (source.Contains("V0934_YOL_CALISMASI")) return originalSkin.highConstructionBarrier;
        if (source.Contains("V0934_YUK_KASALARI")) return originalSkin.cargoCrates;
        if (source.Contains("V0934_BUYUK_COP")) return originalSkin.largeStreetBin;
        return null;
    }
}

[DisallowMultipleComponent]
public sealed class KA10EnvironmentV2InstallState : MonoBehaviour
{
    public Transform originalSpawnPoint;
    public Vector3 originalSpawnWorldPosition;
    public bool spawnChanged;
    public KA10EnvironmentV1ObstacleSkin originalSkin;
    public bool originalSkinRecorded;
    public GameObject oldLow;
    public GameObject oldHigh;
    public GameObject oldCrates;
    public GameObject oldBin;
    public bool visualsChanged;
}

[DisallowMultipleComponent]
public sealed class KA10EnvironmentV3State : MonoBehaviour
{
    public List<Transform> alignedFlagMounts = new List<Transform>();
    public List<Vector3> originalLocalPositions = new List<Vector3>();
}
