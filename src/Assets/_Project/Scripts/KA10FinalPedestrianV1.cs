/*
 * Adds decorative accessories to pedestrians, once each. Every scanSeconds of scaled time, it
 * needs three conditions: a GameManager on the same object is running, a selection with
 * projectConfig exists, and RA26PerformanceCoreV1 is not running in this scene. It then finds
 * KosanAdamV0942sPedestrianMotion objects whose names start with V0942S_YAYA_ and gives each new
 * one a child holding collider-free cubes. Instance IDs in a set stop repeat work, and the child
 * name check guards again after the set is cleared. The three materials are created on first use,
 * shared by all accessories and destroyed with this component.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// KA10 V1 final: adds only walkable-side accessories to the existing
/// active V0942S pedestrians. No colliders, rays, paths, speed or death logic is touched.
/// </summary>
[DisallowMultipleComponent]
public sealed class KA10FinalPedestrianV1 : MonoBehaviour
{
    [Range(0.1f, 1f)] public float scanSeconds = 0.35f;
    [Range(1.2f, 2.1f)] public float pedestrianVisualHeight = 1.65f;
    [Range(0f, 1f)] public float avatarReplacementChance = 0.68f;

    KosanAdamV091CharacterSelection selection;
    readonly HashSet<int> seen = new HashSet<int>();
    float nextScan;
    int cycle;
    bool warned;
    Material policeBlue;
    Material accessoryGold;
    Material charcoal;

    void Start()
    {
        selection = GetComponent<KosanAdamV091CharacterSelection>();
    }

    void Update()
    {
        if (RA26PerformanceCoreV1.IsRunningIn(gameObject.scene)) return;
        if (Time.time < nextScan) return;
        nextScan = Time.time + scanSeconds;
        GameManager manager = GetComponent<GameManager>();
        // Clearing when the run stops lets the next run rescan; accessories already added are kept
        // by the child-name check.
        if (manager == null || !manager.IsRunning) { seen.Clear(); return; }
        if (selection == null) selection = GetComponent<KosanAdamV091CharacterSelection>();
        if (selection == null || selection.projectConfig == null)
        {
            // Warns once; every interval is skipped until both references exist.
            if (!warned) Debug.LogWarning("[RA FINAL NPC] CharacterSelection/ProjectConfig yok; eski yayalar korunur.", this);
            warned = true;
            return;
        }

        KosanAdamV0942sPedestrianMotion[] pedestrians = FindObjectsByType<KosanAdamV0942sPedestrianMotion>(FindObjectsSortMode.None);
        for (int i = 0; i < pedestrians.Length; i++)
        {
            KosanAdamV0942sPedestrianMotion motion = pedestrians[i];
            if (motion == null || motion.gameObject == null) continue;
            GameObject root = motion.gameObject;
            if (!root.name.StartsWith("V0942S_YAYA_")) continue;

            int id = root.GetInstanceID();
            // HashSet.Add returns false for an ID already handled.
            if (!seen.Add(id)) continue;
            AddStreetStyle(root);
        }
        // Caps the set at 1000 entries; after clearing, AddStreetStyle's name check prevents
        // duplicates.
        if (seen.Count > 1000) seen.Clear();
    }

    Material Mat(ref Material material, Color tint)
    {
        // Built once and cached through the ref field; URP Lit is tried first and Standard second,
        // and _BaseColor is also set for shaders that read it.
        if (material != null) return material;
        Shader shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null) shader = Shader.Find("Standard");
        material = new Material(shader);
        material.color = tint;
        if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", tint);
        return material;
    }

    static void Box(Transform parent, string name, Vector3 position, Vector3 size, Material mat)
    {
        GameObject o = GameObject.CreatePrimitive(PrimitiveType.Cube);
        o.name = name;
        o.transform.SetParent(parent, false);
        o.transform.localPosition = position;
        o.transform.localScale = size;
        Collider own = o.GetComponent<Collider>();
        // Disabled at once because Destroy removes the collider only at end of frame.
        if (own != null) { own.enabled = false; Destroy(own); }
        o.GetComponent<Renderer>().sharedMaterial = mat;
    }

    void AddStreetStyle(GameObject root)
    {
        if (root.transform.Find("KA10_FINAL_YAYA_AKSESUAR") != null) return;
        GameObject accessory = new GameObject("KA10_FINAL_YAYA_AKSESUAR");
        accessory.transform.SetParent(root.transform, false);

        // Styles rotate in pedestrian order: the first gets cap, visor and badge, the second a
        // phone, the third a bag with handle, and the fourth starts over.
        int style = cycle++ % 3;
        Material police = Mat(ref policeBlue, new Color(0.08f, 0.17f, 0.28f));
        Material gold = Mat(ref accessoryGold, new Color(0.92f, 0.70f, 0.23f));
        Material dark = Mat(ref charcoal, new Color(0.12f, 0.13f, 0.17f));

        if (style == 0)
        {
            // Offsets and sizes are in the pedestrian root's local space, so they scale and turn
            // with it.
            Box(accessory.transform, "Polis_Sapka", new Vector3(0f, 1.31f, 0f), new Vector3(0.46f, 0.12f, 0.43f), police);
            Box(accessory.transform, "Sapka_Siper", new Vector3(0f, 1.26f, -0.19f), new Vector3(0.43f, 0.035f, 0.19f), police);
            Box(accessory.transform, "Gogus_Rozet", new Vector3(0.14f, 0.65f, -0.195f), new Vector3(0.09f, 0.1f, 0.045f), gold);
        }
        else if (style == 1)
        {
            Box(accessory.transform, "Telefon", new Vector3(0.47f, 0.58f, -0.16f), new Vector3(0.09f, 0.19f, 0.04f), dark);
        }
        else
        {
            Box(accessory.transform, "Alisveris_Cantasi", new Vector3(-0.43f, -0.02f, -0.06f), new Vector3(0.32f, 0.32f, 0.15f), police);
            Box(accessory.transform, "Canta_Sapi", new Vector3(-0.43f, 0.18f, -0.06f), new Vector3(0.025f, 0.17f, 0.025f), gold);
        }
    }

    void OnDestroy()
    {
        if (policeBlue != null) Destroy(policeBlue);
        if (accessoryGold != null) Destroy(accessoryGold);
        if (charcoal != null) Destroy(charcoal);
    }
}
