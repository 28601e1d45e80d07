/*
 * Builds stripped visual copies of character models, each filmed by its own orthographic camera
 * into a RenderTexture that callers fetch by model index through GetTexture. Initialize runs once:
 * it moves the rig to a distant point, adds a directional light that reaches only the preview
 * layer, and builds at most six slots. LateUpdate enables the cameras only while the main menu's
 * play button is showing or the settings panel is open, and then bobs, sways and swings limbs on
 * each copy. OnDestroy detaches and releases the textures.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// V0.9.4.1 — real 3D character preview for menu/settings.
/// Each slot is a full visual copy of its playable model inside an isolated layer and render texture.
/// Scripts, colliders, rigidbodies, audio and particles of the copy are disabled; only a humanoid Idle animator is re-enabled.
/// </summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV0941LivePreview : MonoBehaviour
{
    /// <summary>
    /// The copies, the preview light's culling mask and every preview camera's culling mask all use
    /// this layer, so each camera sees only preview copies.
    /// </summary>
    const int PreviewLayer = 30;
    /// <summary>
    /// Models at index 6 and above get no slot, so GetTexture returns null for them.
    /// </summary>
    const int MaxLiveCharacters = 6;
    const int TargetWidth = 256;
    const int TargetHeight = 360;

    sealed class Slot
    {
        public GameObject model;
        public Transform modelTransform;
        public Vector3 basePosition;
        public Camera camera;
        public RenderTexture texture;
        public KosanAdamV091AvatarMotion pose;
        public Animator humanoidPreview;
        public Quaternion headRotation;
    }

    /// <summary>
    /// Indexed like the characterModels array given to Initialize; a null entry marks a model that
    /// was skipped or failed to build.
    /// </summary>
    Slot[] slots;
    GameManager manager;
    KosanAdamV090AudioMenu settings;
    bool initialized;
    /// <summary>
    /// Last camera state applied; LateUpdate touches the cameras only when the wanted state differs
    /// from this.
    /// </summary>
    bool renderOn;

    public void Initialize(GameManager owner, KosanAdamV090AudioMenu settingsPanel, GameObject[] characterModels)
    {
        // The flag is set before the null check, so any later call does nothing, even after a null
        // model array.
        if (initialized) return;
        initialized = true;
        manager = owner;
        settings = settingsPanel;
        if (characterModels == null) return;

        // Sized to the whole input so slot indices match the caller's model indices, although only
        // the first MaxLiveCharacters are built.
        slots = new Slot[characterModels.Length];
        transform.position = new Vector3(2000f, 1000f, 2000f);
        GameObject lightObject = new GameObject("PreviewOnlyLight", typeof(Light));
        lightObject.transform.SetParent(transform, false);
        lightObject.transform.rotation = Quaternion.Euler(35f, -28f, 0f);
        Light light = lightObject.GetComponent<Light>();
        light.type = LightType.Directional;
        light.intensity = 0.9f;
        light.cullingMask = 1 << PreviewLayer;
        light.shadows = LightShadows.None;

        int ready = 0;
        for (int i = 0; i < characterModels.Length && i < MaxLiveCharacters; i++)
        {
            if (characterModels[i] == null) continue;
            Slot slot = BuildSlot(characterModels[i], i);
            // ready counts built slots; the log compares it with the full input length, e.g. "6/8"
            // when eight models are given.
            if (slot != null) { slots[i] = slot; ready++; }
        }
        Debug.Log("[V0941B] Live 3D preview created: " + ready + "/" + characterModels.Length + " (additional slots fall back to text)");
    }

    public Texture GetTexture(int index)
    {
        // Returns null when not initialized, for an out-of-range index, or for a slot that was
        // skipped or failed.
        return slots != null && index >= 0 && index < slots.Length && slots[index] != null ? slots[index].texture : null;
    }

    Slot BuildSlot(GameObject source, int index)
    {
        GameObject root = new GameObject("PreviewSlot_" + index);
        root.transform.SetParent(transform, false);
        // Slots are 14 units apart along local x, so slot 2 sits at x = 28.
        root.transform.localPosition = new Vector3(index * 14f, 0f, 0f);
        // The root stays inactive while the copy is made and stripped, so the copy's OnEnable and
        // Start don't run before its components are disabled below.
        root.SetActive(false);
        GameObject copy = Object.Instantiate(source, root.transform, false);
        copy.name = "VisualCopy_" + source.name;
        copy.transform.localPosition = Vector3.zero;
        copy.transform.localRotation = Quaternion.identity;
        copy.SetActive(true);

        // Every MonoBehaviour is disabled, including any avatar-motion component; LateUpdate then
        // drives that component's limb transforms itself.
        MonoBehaviour[] scripts = copy.GetComponentsInChildren<MonoBehaviour>(true);
        for (int i = 0; i < scripts.Length; i++) if (scripts[i] != null) scripts[i].enabled = false;
        Rigidbody[] bodies = copy.GetComponentsInChildren<Rigidbody>(true);
        for (int i = 0; i < bodies.Length; i++) { bodies[i].isKinematic = true; bodies[i].detectCollisions = false; }
        Collider[] colliders = copy.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < colliders.Length; i++) colliders[i].enabled = false;
        // All animators start disabled; after bounds are measured, at most one humanoid animator
        // is turned back on.
        Animator[] animators = copy.GetComponentsInChildren<Animator>(true);
        for (int i = 0; i < animators.Length; i++) animators[i].enabled = false;
        AudioSource[] audio = copy.GetComponentsInChildren<AudioSource>(true);
        for (int i = 0; i < audio.Length; i++) audio[i].enabled = false;
        ParticleSystem[] particles = copy.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < particles.Length; i++) particles[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        SetLayerRecursively(copy.transform, PreviewLayer);
        root.SetActive(true);
        // The root is active again here because GetComponentsInChildren(false) skips inactive
        // objects; bounds are the union of all enabled renderers.
        Renderer[] renderers = copy.GetComponentsInChildren<Renderer>(false);
        Bounds bounds = new Bounds();
        bool hasBounds = false;
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] == null || !renderers[i].enabled) continue;
            if (!hasBounds) { bounds = renderers[i].bounds; hasBounds = true; }
            else bounds.Encapsulate(renderers[i].bounds);
        }
        // With no enabled renderer there is nothing to frame, so the whole slot root is destroyed
        // and null is returned.
        if (!hasBounds)
        {
            Debug.LogWarning("[V0941B] Avatar has no visible Renderer: " + source.name);
            Destroy(root); return null;
        }

        Slot slot = new Slot();
        slot.model = root;
        slot.modelTransform = copy.transform;
        slot.basePosition = copy.transform.localPosition;
        slot.pose = copy.GetComponent<KosanAdamV091AvatarMotion>();
        if (slot.pose != null && slot.pose.head != null) slot.headRotation = slot.pose.head.localRotation;
        // The first animator with a valid humanoid avatar, a controller and a Base Layer.Idle
        // state is re-enabled and started at Idle's first frame; the rest stay off.
        for (int i = 0; i < animators.Length; i++)
        {
            Animator animator = animators[i];
            if (animator == null || animator.avatar == null || !animator.avatar.isHuman || !animator.avatar.isValid ||
                animator.runtimeAnimatorController == null || !animator.HasState(0, Animator.StringToHash("Base Layer.Idle"))) continue;
            // Root motion is off so the clip can't move the model; LateUpdate sets the copy's root
            // position and rotation each frame.
            animator.applyRootMotion = false;
            animator.enabled = true;
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            animator.Play("Idle", 0, 0f);
            slot.humanoidPreview = animator;
            break;
        }
        // 256×360 with a 16-bit depth buffer; ARGB32 keeps the alpha of the transparent clear
        // colour.
        RenderTexture target = new RenderTexture(TargetWidth, TargetHeight, 16, RenderTextureFormat.ARGB32);
        target.name = "V0941B_3D_" + index;
        target.filterMode = FilterMode.Bilinear;
        target.wrapMode = TextureWrapMode.Clamp;
        target.Create();

        GameObject cameraObject = new GameObject("PreviewCamera_" + index, typeof(Camera));
        cameraObject.transform.SetParent(transform, false);
        Camera camera = cameraObject.GetComponent<Camera>();
        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        camera.cullingMask = 1 << PreviewLayer;
        camera.orthographic = true;
        float aspect = (float)TargetWidth / TargetHeight;
        // The size is half the view height. Example: aspect = 256/360 ≈ 0.711; bounds 1.8 high and
        // 0.6 wide give max(0.75, 1.242, 0.6/1.422×1.16 ≈ 0.489) = 1.242, a view 2.48 high. The
        // width term covers wide models.
        camera.orthographicSize = Mathf.Max(0.75f, bounds.size.y * 0.69f, (bounds.size.x / (2f * aspect)) * 1.16f);
        camera.nearClipPlane = 0.05f;
        camera.farClipPlane = 60f;
        camera.allowHDR = false;
        camera.allowMSAA = false;
        camera.targetTexture = target;
        // The camera sits 9 units along +z from the bounds centre and slightly above, which is
        // well inside the 60-unit far plane.
        camera.transform.position = bounds.center + new Vector3(0f, 0.06f, 9f);
        camera.transform.LookAt(bounds.center);
        // Cameras start off; LateUpdate turns them on only while a menu is showing.
        camera.enabled = false;

        slot.camera = camera;
        slot.texture = target;
        return slot;
    }

    static void SetLayerRecursively(Transform node, int layer)
    {
        node.gameObject.layer = layer;
        foreach (Transform child in node) SetLayerRecursively(child, layer);
    }

    void LateUpdate()
    {
        if (slots == null) return;
        // The main menu counts as showing when the game isn't running and its play button is
        // active in the hierarchy.
        bool gameMenu = manager != null && !manager.IsRunning && manager.playButton != null && manager.playButton.activeInHierarchy;
        bool settingsMenu = settings != null && settings.IsSettingsPanelOpen;
        bool on = gameMenu || settingsMenu;
        if (on != renderOn)
        {
            renderOn = on;
            foreach (var slot in slots) if (slot != null && slot.camera != null) slot.camera.enabled = renderOn;
        }
        if (!renderOn) return;

        // Unscaled time keeps the motion going while Time.timeScale is zero.
        float t = Time.unscaledTime;
        for (int i = 0; i < slots.Length; i++)
        {
            Slot slot = slots[i];
            if (slot == null || slot.modelTransform == null) continue;
            // Each slot is offset by 0.32 rad of phase so neighbours move out of step. The copy
            // bobs ±0.025 units around basePosition and yaws ±7°.
            float phase = t * 1.6f + i * 0.32f;
            slot.modelTransform.localPosition = slot.basePosition + new Vector3(0f, Mathf.Sin(phase) * 0.025f, 0f);
            slot.modelTransform.localRotation = Quaternion.Euler(0f, Mathf.Sin(phase * 0.48f) * 7f, 0f);
            if (slot.pose == null) continue;
            // Arms swing ±6° in opposite directions and legs ±2.7° (0.45 of that). Because this
            // runs in LateUpdate after animation, these rotations override any animator pose for
            // the frame.
            float swing = Mathf.Sin(phase) * 6f;
            if (slot.pose.leftArm != null) slot.pose.leftArm.localRotation = Quaternion.Euler(-swing, 0f, 0f);
            if (slot.pose.rightArm != null) slot.pose.rightArm.localRotation = Quaternion.Euler(swing, 0f, 0f);
            if (slot.pose.leftLeg != null) slot.pose.leftLeg.localRotation = Quaternion.Euler(swing * 0.45f, 0f, 0f);
            if (slot.pose.rightLeg != null) slot.pose.rightLeg.localRotation = Quaternion.Euler(-swing * 0.45f, 0f, 0f);
            if (slot.pose.tail != null) slot.pose.tail.localRotation = Quaternion.Euler(10f + Mathf.Sin(phase) * 8f, Mathf.Sin(phase * 0.71f) * 10f, 5f);
            // The head nods ±2° on top of its saved rest rotation, while the other limbs are set
            // outright.
            if (slot.pose.head != null) slot.pose.head.localRotation = slot.headRotation * Quaternion.Euler(Mathf.Sin(phase * 0.65f) * 2f, 0f, 0f);
        }
    }

    void OnDestroy()
    {
        if (slots == null) return;
        // Each camera's target is cleared before its texture is released and destroyed, so no
        // camera is left pointing at a destroyed texture.
        for (int i = 0; i < slots.Length; i++)
            if (slots[i] != null && slots[i].texture != null) { if (slots[i].camera != null) slots[i].camera.targetTexture = null; slots[i].texture.Release(); Destroy(slots[i].texture); }
    }
}
