/*
 * Adds small sphere details to tram and simit-stall hazard objects, picked by the prefix of their
 * name. Update polls all hazards on a timer while the GameManager on this object is running,
 * unless RA26PerformanceCoreV1.IsRunningIn reports true for this scene. TryDecorateAtBirth applies
 * the same check to a single root. A child named "KA10_FINAL_Detay" marks a root as done, so it is
 * never decorated twice. Materials are made lazily, shared by every detail and destroyed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public sealed class KA10FinalPropTrimV1 : MonoBehaviour
{
    public bool brightenTramLights = true;
    public bool highlightSimitAwning = true;
    [Range(0.15f, 0.8f)] public float scanInterval = 0.4f;
    float nextScan;
    Material warmLight;
    Material brass;
    Material simitBrass;

    Material CreateMat(Color color)
    {
        // Falls back from URP Unlit to Unlit/Color to Standard, then sets whichever colour
        // property the chosen shader has, so the colour applies under either pipeline.
        Shader shader = Shader.Find("Universal Render Pipeline/Unlit");
        if (shader == null) shader = Shader.Find("Unlit/Color");
        if (shader == null) shader = Shader.Find("Standard");
        Material mat = new Material(shader);
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", color);
        if (mat.HasProperty("_Color")) mat.SetColor("_Color", color);
        return mat;
    }

    public void TryDecorateAtBirth(Transform root)
    {
        // The marker-child check makes repeat calls harmless. Because of else-if, a name matching
        // both prefixes gets only the tram detail.
        if (root == null || root.Find("KA10_FINAL_Detay") != null) return;
        if (brightenTramLights && root.name.StartsWith("V0942J_NOSTALJIK")) MakeTramDetail(root);
        else if (highlightSimitAwning && root.name.StartsWith("V0942R_SIMITCI")) MakeSimitDetail(root);
    }

    void Update()
    {
        if (RA26PerformanceCoreV1.IsRunningIn(gameObject.scene)) return;
        var manager = GetComponent<GameManager>();
        // Throttles the scan: with scanInterval 0.4, a scan at t=10.0 sets nextScan to 10.4, so
        // frames before then skip the FindObjectsByType search.
        if (manager == null || !manager.IsRunning || Time.time < nextScan) return;
        nextScan = Time.time + scanInterval;
        var hazards = Object.FindObjectsByType<KosanAdamV0932HazardMotion>(FindObjectsSortMode.None);
        foreach (var hazard in hazards)
        {
            if (hazard == null || hazard.gameObject == null) continue;
            Transform root = hazard.transform;
            if (root.Find("KA10_FINAL_Detay") != null) continue;
            if (brightenTramLights && root.name.StartsWith("V0942J_NOSTALJIK")) MakeTramDetail(root);
            else if (highlightSimitAwning && root.name.StartsWith("V0942R_SIMITCI")) MakeSimitDetail(root);
        }
    }

    void Sphere(Transform parent, string name, Vector3 pos, Vector3 scale, Material mat)
    {
        GameObject item = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        item.name = name;
        item.transform.SetParent(parent, false);
        item.transform.localPosition = pos;
        item.transform.localScale = scale;
        Collider col = item.GetComponent<Collider>();
        // Destroy is deferred to the end of the frame, so disabling the collider first stops it
        // colliding in the meantime.
        if (col != null) { col.enabled = false; Destroy(col); }
        Renderer rend = item.GetComponent<Renderer>();
        // The shared material lets every sphere reuse one instance instead of cloning a new one.
        if (rend != null) rend.sharedMaterial = mat;
    }

    Transform Group(Transform root)
    {
        GameObject group = new GameObject("KA10_FINAL_Detay");
        group.transform.SetParent(root, false);
        return group.transform;
    }

    void MakeTramDetail(Transform root)
    {
        if (warmLight == null) warmLight = CreateMat(new Color(1f, 0.88f, 0.47f));
        if (brass == null) brass = CreateMat(new Color(0.79f, 0.64f, 0.35f));
        Transform group = Group(root);
        // The two ±1 arrays give four lamp corners, each with a brass rim and a light. The light
        // sits at |z| 2.39 against the rim's 2.35, slightly further out, which makes eight spheres
        // per tram.
        int[] zs = { -1, 1 };
        int[] xs = { -1, 1 };
        foreach (int z in zs)
        foreach (int x in xs)
        {
            Sphere(group, "Far_Cerceve", new Vector3(x * 0.62f, 1.22f, z * 2.35f), new Vector3(0.28f, 0.28f, 0.06f), brass);
            Sphere(group, "Far_Isik", new Vector3(x * 0.62f, 1.22f, z * 2.39f), new Vector3(0.18f, 0.18f, 0.045f), warmLight);
        }
    }

    void MakeSimitDetail(Transform root)
    {
        if (simitBrass == null) simitBrass = CreateMat(new Color(0.86f, 0.67f, 0.28f));
        Transform group = Group(root);
        Sphere(group, "Pirinc_Sus_Sol", new Vector3(-0.63f, 1.66f, -0.87f), new Vector3(0.085f, 0.085f, 0.085f), simitBrass);
        Sphere(group, "Pirinc_Sus_Sag", new Vector3(0.63f, 1.66f, -0.87f), new Vector3(0.085f, 0.085f, 0.085f), simitBrass);
    }

    void OnDestroy()
    {
        // Materials built with new Material are not freed along with the GameObject, so they are
        // released here.
        if (warmLight != null) Destroy(warmLight);
        if (brass != null) Destroy(brass);
        if (simitBrass != null) Destroy(simitBrass);
    }
}
