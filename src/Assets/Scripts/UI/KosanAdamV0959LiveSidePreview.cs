/*
 * Places up to two inert clones of given actors in front of the camera so they appear inside UI
 * card rectangles on the menu. Show stores each request as pending. While the menu is visible, it
 * builds a clone whose behaviours, physics, audio, cameras, lights, canvases and particles are
 * off, posed in a chosen animator state. LateUpdate picks a camera that draws to the screen,
 * re-measures the center actor's on-screen height about every 0.65 s, and rescales and repositions
 * each clone about every 0.08 s. It also swings the limbs of clones carrying a
 * KosanAdamV091AvatarMotion every frame. SetMenuEnabled replays the pending requests, so Show
 * calls made while hidden take effect once the menu opens.
 */
using System;
using UnityEngine;

/// <summary>
/// KOŞAN ADAM v0.9.5.9
/// Shows up to two live actor clones on the menu, each fitted inside its UI card slot
/// and sized relative to the center gameplay actor.
/// </summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV0959LiveSidePreview : MonoBehaviour
{
    /// <summary>
    /// Only indices 0 and 1 exist; the pending arrays keep the latest Show arguments per slot even
    /// while the menu is hidden.
    /// </summary>
    private readonly Slot[] slots = new Slot[2];
    private readonly GameObject[] pendingSources = new GameObject[2];
    private readonly GameObject[] pendingTemplates = new GameObject[2];
    private readonly RectTransform[] pendingTargets = new RectTransform[2];
    private Camera targetCamera;
    private bool menuVisible;
    private float nextLayout;
    private bool cameraWarning;
    private GameObject centerGameplayActor;
    private GameManager gameManager;
    /// <summary>
    /// Stays 0 until a measurement succeeds; until then Position falls back to 13% of screen
    /// height.
    /// </summary>
    private float centerPixelHeight;
    private float nextReferenceMeasure;
    /// <summary>
    /// Side clones aim for 62% of the center actor's measured pixel height but never exceed 73% of
    /// their card's height.
    /// </summary>
    private const float SideToCenterHeight = 0.62f;
    private const float MaxSideCardFill = 0.73f;
    public void SetCenterReference(GameObject actor)
    {
        // Assigning the same actor again keeps the current measurement. A new actor drops the old
        // height and zeroes both timers, so the next LateUpdate measures and lays out again.
        if (centerGameplayActor == actor) return;
        centerGameplayActor = actor;
        centerPixelHeight = 0f;
        nextReferenceMeasure = 0f;
        nextLayout = 0f;
    }

    private sealed class Slot
    {
        /// <summary>
        /// root is the container destroyed on Clear; visual is the clone under it. centerLocal is
        /// the bounds center in the clone's space, and sourceHeight is the world height at
        /// initialScale.
        /// </summary>
        public GameObject root, visual, source, template;
        public RectTransform target;
        public Vector3 initialScale;
        public KosanAdamV091AvatarMotion legacyPose;
        public Quaternion initialHead;
        public float phase;
        public Vector3 centerLocal;
        public float sourceHeight;
    }
    /// <summary>
    /// Camera-space depth for placing clones; it stays at 6 until the center actor is measured far
    /// enough past the near plane.
    /// </summary>
    private float centerDepth = 6f;

    public void Initialize()
    {
        name = "KA0959_TWO_LIVE_MENU_ACTORS_ONLY";
        gameManager = FindFirstObjectByType<GameManager>();
        // Starts inactive, so LateUpdate does nothing until SetMenuEnabled(true).
        gameObject.SetActive(false);
    }

    public void SetMenuEnabled(bool enabled)
    {
        menuVisible = enabled;
        if (gameObject.activeSelf != enabled) gameObject.SetActive(enabled);
        if (enabled)
        {
            nextLayout = 0f;
            // Builds any stored requests now; slots whose source and template are unchanged only
            // refresh their card target.
            for (int i = 0; i < 2; i++) Show(i, pendingSources[i], pendingTargets[i], pendingTemplates[i]);
        }
    }

    public void Show(int slot, GameObject source, RectTransform target, GameObject prefabTemplate = null)
    {
        // Arguments are stored before the visibility check, so they survive until the menu opens.
        if (slot < 0 || slot > 1) return;
        pendingSources[slot] = source; pendingTemplates[slot] = prefabTemplate; pendingTargets[slot] = target;
        if (!menuVisible) return;
        // A null source or target removes any existing clone for that slot.
        if (source == null || target == null) { Clear(slot); return; }
        // With the same source and template, the clone is reused and only the card rectangle
        // changes.
        if (slots[slot] != null && slots[slot].source == source && slots[slot].template == prefabTemplate)
        {
            slots[slot].target = target;
            return;
        }
        Clear(slot);

        var rootGo = new GameObject("KA0959_Side_" + slot);
        rootGo.transform.SetParent(transform, false);
        // The clone is instantiated under an inactive root, so it stays inactive while its
        // components are switched off below.
        rootGo.SetActive(false);
        // A template, when given, is cloned instead of the live source, but it still takes the
        // source's local scale and rotation.
        var visualGo = Instantiate(prefabTemplate != null ? prefabTemplate : source, rootGo.transform, false);
        visualGo.name = "KA0959B_LiveVisual_" + source.name;
        visualGo.transform.localPosition = Vector3.zero;
        visualGo.transform.localScale = source.transform.localScale;
        visualGo.transform.localRotation = source.transform.localRotation;
        visualGo.SetActive(true);

        // Every MonoBehaviour in the clone is disabled, including motion scripts; the code below
        // still reads their fields directly.
        foreach (var d in visualGo.GetComponentsInChildren<MonoBehaviour>(true))
            if (d != null) d.enabled = false;
        foreach (var c in visualGo.GetComponentsInChildren<Collider>(true)) if (c != null) c.enabled = false;
        foreach (var rb in visualGo.GetComponentsInChildren<Rigidbody>(true))
            if (rb != null) { rb.isKinematic = true; rb.detectCollisions = false; }
        foreach (var a in visualGo.GetComponentsInChildren<AudioSource>(true)) if (a != null) a.enabled = false;
        foreach (var cam in visualGo.GetComponentsInChildren<Camera>(true)) if (cam != null) cam.enabled = false;
        foreach (var l in visualGo.GetComponentsInChildren<Light>(true)) if (l != null) l.enabled = false;
        foreach (var c in visualGo.GetComponentsInChildren<Canvas>(true)) if (c != null) c.enabled = false;
        foreach (var ps in visualGo.GetComponentsInChildren<ParticleSystem>(true))
            if (ps != null) ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        // Locks the highest-detail LOD so the small preview keeps full meshes.
        foreach (var g in visualGo.GetComponentsInChildren<LODGroup>(true)) if (g != null) g.ForceLOD(0);

        var renderers = visualGo.GetComponentsInChildren<Renderer>(true);
        int meshCount = 0;
        // Each mesh renderer is enabled, and its parents up to the clone are activated, so parts
        // hidden in the source still show. Other renderer types keep their state.
        foreach (var r in renderers)
        {
            if (r == null) continue;
            if (!(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
            meshCount++;
            r.enabled = true;
            for (var t = r.transform; t != null && t != rootGo.transform; t = t.parent)
            {
                t.gameObject.SetActive(true);
                if (t == visualGo.transform) break;
            }
        }
        if (meshCount == 0)
            Debug.LogWarning("[KA0959B] Missing mesh in live side clone: " + source.name, this);
        rootGo.SetActive(true);
        // Turns the posed visual to the manager's intro yaw; Position repeats this on every layout
        // pass.
        var posedCharacter = visualGo.GetComponentInChildren<KosanAdamV0956Motion>(true);
        if (posedCharacter != null && posedCharacter.visual != null && gameManager != null)
            posedCharacter.visual.transform.localRotation = Quaternion.Euler(0f, gameManager.introFacingY, 0f);
        // Prefers the motion component's own Animator, otherwise the first Animator in the clone.
        Animator visual = posedCharacter != null && posedCharacter.visual != null
            ? posedCharacter.visual : visualGo.GetComponentInChildren<Animator>(true);
        Animator sourceAnim = source.GetComponentInChildren<Animator>(true);
        // The source's controller replaces the clone's, so a template still gets the source's
        // states.
        if (visual != null && sourceAnim != null && sourceAnim.runtimeAnimatorController != null)
        {
            visual.runtimeAnimatorController = sourceAnim.runtimeAnimatorController;
        }
        if (visual != null && visual.runtimeAnimatorController != null)
        {
            // Root motion is off so animation cannot move the clone off its placement, and
            // unscaled time keeps it animating whatever Time.timeScale is.
            visual.enabled = true; visual.applyRootMotion = false;
            visual.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            visual.updateMode = AnimatorUpdateMode.UnscaledTime;
            if (visual.isActiveAndEnabled)
            {
                visual.Rebind();
                var motion = visualGo.GetComponentInChildren<KosanAdamV0956Motion>(true);
                var profile = motion != null ? motion.profile : null;
                // When the profile enables menu slots, menuOverrideSlot is clamped to 0–8 and
                // picks a name; for example, 4 selects RunningJump.
                string Pose = profile != null && profile.useV0957MenuAndCardSlots
                    ? new[] { "Idle", "Run", "Walk", "Jump", "RunningJump", "Underpass", "Hit", "KnockDown", "Dance" }[Mathf.Clamp(profile.menuOverrideSlot, 0, 8)]
                    : "Idle";
                // A state missing on layer 0 falls back to Idle; if Idle is missing too, nothing
                // plays. Update(0) applies the first frame at once.
                if (!visual.HasState(0, Animator.StringToHash("Base Layer." + Pose))) Pose = "Idle";
                if (visual.HasState(0, Animator.StringToHash("Base Layer." + Pose)))
                { visual.Play(Pose, 0, 0f); visual.Update(0f); }
            }
        }
        var slotData = new Slot
        {
            root = rootGo, visual = visualGo, source = source, template = prefabTemplate, target = target,
            initialScale = visualGo.transform.localScale,
            legacyPose = visualGo.GetComponentInChildren<KosanAdamV091AvatarMotion>(true)
        };
        if (slotData.legacyPose != null && slotData.legacyPose.head != null)
            slotData.initialHead = slotData.legacyPose.head.localRotation;
        // Puts the two clones' swings out of step: slot 1 runs 0.73 radians ahead of slot 0.
        slotData.phase = slot * 0.73f;
        Bounds local;
        // Bounds are taken after posing and at the source's scale, which Position's scale formula
        // relies on.
        if (GetAccurateBounds(visualGo, out local))
        {
            slotData.centerLocal = visualGo.transform.InverseTransformPoint(local.center);
            slotData.sourceHeight = Mathf.Max(0.05f, local.size.y);
        }
        else
        {
            // Without measurable meshes, a default height of 1.7 centered 0.85 up is assumed.
            slotData.centerLocal = Vector3.up * 0.85f;
            slotData.sourceHeight = 1.7f;
            Debug.LogWarning("[KA0959] No visible mesh bounds for " + source.name, this);
        }
        slots[slot] = slotData;
        nextLayout = 0f;
        if (renderers.Length == 0)
            Debug.LogWarning("[KA0959] Side actor source has no renderers: " + source.name, this);
    }
    private static bool ActiveToRoot(Transform child, Transform root)
    {
        // Reports whether every object from child up to root is itself active; reaching the top
        // without meeting root gives false.
        for (Transform t = child; t != null; t = t.parent)
        {
            if (!t.gameObject.activeSelf) return false;
            if (t == root) return true;
        }
        return false;
    }
    private void Clear(int i)
    {
        // Deactivating hides the clone at once, since Destroy takes effect only at the end of the
        // frame.
        if (slots[i] != null && slots[i].root != null) { slots[i].root.SetActive(false); Destroy(slots[i].root); }
        slots[i] = null;
    }

    private void LateUpdate()
    {
        if (!menuVisible) return;
        // Re-chooses the camera when it is missing, disabled or rendering to a texture.
        // Camera.main is preferred, otherwise the first active camera that draws to the screen.
        if (targetCamera == null || !targetCamera.isActiveAndEnabled || targetCamera.targetTexture != null)
        {
            targetCamera = Camera.main;
            if (targetCamera == null || targetCamera.targetTexture != null)
                foreach (var cam in Camera.allCameras)
                    if (cam != null && cam.isActiveAndEnabled && cam.targetTexture == null) { targetCamera = cam; break; }
        }
        // The warning flag is only ever set, so the message appears once per component.
        if (targetCamera == null) { if (!cameraWarning) { Debug.LogWarning("[KA0959] Main game camera not found for side actors", this); cameraWarning = true; } return; }
        // Throttled on unscaled time: placement runs at most every 0.08 s and measurement at most
        // every 0.65 s.
        if (Time.unscaledTime >= nextLayout)
        {
            nextLayout = Time.unscaledTime + 0.08f;
            if (Time.unscaledTime >= nextReferenceMeasure)
            {
                nextReferenceMeasure = Time.unscaledTime + 0.65f;
                MeasureCenterActor();
            }
            for (int i = 0; i < 2; i++)
                if (slots[i] != null) Position(i);
        }
        for (int i = 0; i < 2; i++)
        {
            var slot = slots[i];
            if (slot == null || slot.legacyPose == null) continue;
            // Arms swing ±6 degrees and legs 45% of that, in opposite pairs. The head nods ±2
            // degrees at 0.6 of that frequency on top of its captured rotation.
            float time = Time.unscaledTime * 1.5f + slot.phase;
            float swing = Mathf.Sin(time) * 6f;
            var m = slot.legacyPose;
            if (m.leftArm != null) m.leftArm.localRotation = Quaternion.Euler(-swing, 0f, 0f);
            if (m.rightArm != null) m.rightArm.localRotation = Quaternion.Euler(swing, 0f, 0f);
            if (m.leftLeg != null) m.leftLeg.localRotation = Quaternion.Euler(swing * 0.45f, 0f, 0f);
            if (m.rightLeg != null) m.rightLeg.localRotation = Quaternion.Euler(-swing * 0.45f, 0f, 0f);
            if (m.tail != null) m.tail.localRotation = Quaternion.Euler(10f + Mathf.Sin(time) * 8f, 0f, 5f);
            if (m.head != null) m.head.localRotation = slot.initialHead *
                Quaternion.Euler(Mathf.Sin(time * 0.6f) * 2f, 0f, 0f);
        }
    }

    private void MeasureCenterActor()
    {
        if (targetCamera == null || centerGameplayActor == null || !centerGameplayActor.activeInHierarchy) return;
        Bounds worldBounds;
        if (!GetAccurateBounds(centerGameplayActor, out worldBounds)) return;
        var cam = targetCamera;
        // Projects the top and bottom of the world bounds to screen y to get the actor's pixel
        // height.
        float top = cam.WorldToScreenPoint(worldBounds.center + Vector3.up * worldBounds.extents.y).y;
        float bottom = cam.WorldToScreenPoint(worldBounds.center - Vector3.up * worldBounds.extents.y).y;
        float measuredHeight = Mathf.Abs(top - bottom);
        // Readings below 12 px or at least 120% of screen height are ignored and the previous
        // value kept; on a 1080 px screen, 12 to 1295 px is accepted.
        if (measuredHeight >= 12f && measuredHeight < Screen.height * 1.2f) centerPixelHeight = measuredHeight;
        float depth = Vector3.Dot(worldBounds.center - cam.transform.position, cam.transform.forward);
        // Depth is the distance along the camera's forward axis, kept only when it exceeds the
        // near plane by 0.3 units.
        if (depth > cam.nearClipPlane + 0.3f) centerDepth = depth;
    }

    private void Position(int index)
    {
        var slot = slots[index];
        if (slot == null || slot.visual == null || slot.target == null) return;
        var cam = targetCamera;
        if (cam == null || Screen.width < 2 || Screen.height < 2) return;
        var corners = new Vector3[4];
        slot.target.GetWorldCorners(corners);
        // A null camera makes the corners' world positions count directly as screen pixels, as on
        // a screen-space overlay canvas.
        Vector3 bl = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
        Vector3 tr = RectTransformUtility.WorldToScreenPoint(null, corners[2]);
        float centerX = (bl.x + tr.x) * 0.5f;
        float slotHeight = Mathf.Abs(tr.y - bl.y);
        // Aims at the card center raised by 7.5% of the card's height.
        float centerY = (bl.y + tr.y) * 0.5f + (slotHeight * 0.075f);
        float depth = Mathf.Max(cam.nearClipPlane + 1f, centerDepth);
        var targetWorld = cam.ScreenToWorldPoint(new Vector3(centerX, centerY, depth));
        // Copies the source's world rotation on every layout pass so the clone turns with it.
        if (slot.source != null) slot.visual.transform.rotation = slot.source.transform.rotation;
        var posedCharacter = slot.visual.GetComponentInChildren<KosanAdamV0956Motion>(true);
        if (posedCharacter != null && posedCharacter.visual != null && gameManager != null)
            posedCharacter.visual.transform.localRotation = Quaternion.Euler(0f, gameManager.introFacingY, 0f);
        // For example, a 200 px card caps at 146 px, and a 300 px center actor asks for 186 px, so
        // 146 is used. A perspective camera at depth 6 with 60° field of view on 1080 px gives
        // 2·6·tan30°·146/1080 ≈ 0.94 units, so a 1.7-unit source scales by about 0.55.
        float sideTargetHeight = slotHeight * MaxSideCardFill;
        float desiredScreenHeight = centerPixelHeight > 12f
            ? centerPixelHeight * SideToCenterHeight
            : Screen.height * 0.13f;
        // Never shrinks below 22 px on screen.
        float constrainedHeight = Mathf.Max(
            22f, Mathf.Min(sideTargetHeight, desiredScreenHeight));
        float pixelSize = cam.orthographic
            ? 2f * cam.orthographicSize * (constrainedHeight / Mathf.Max(1f, cam.pixelHeight))
            : 2f * depth * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad * 0.5f) *
                (constrainedHeight / Mathf.Max(1f, cam.pixelHeight));
        // The scale factor is clamped to 0.01–30.
        float scale = Mathf.Clamp(pixelSize / Mathf.Max(0.02f, slot.sourceHeight), 0.01f, 30f);
        slot.visual.transform.localScale = slot.initialScale * scale;
        // After scaling, the clone is shifted so its measured bounds center, not its pivot, lands
        // on the aim point.
        var targetBeforeMove = slot.visual.transform.TransformPoint(slot.centerLocal);
        slot.visual.transform.position += targetWorld - targetBeforeMove;
    }

    private static bool GetAccurateBounds(GameObject actor, out Bounds result)
    {
        result = new Bounds();
        bool any = false;
        // Unions the world bounds of active, enabled mesh renderers; returns false if none had
        // non-zero size.
        foreach (var r in actor.GetComponentsInChildren<Renderer>(true))
        {
            if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
            if (!(r is SkinnedMeshRenderer || r is MeshRenderer)) continue;
            Bounds b = r.bounds;
            if (r is SkinnedMeshRenderer sk && sk.sharedMesh != null)
            {
                // Baked mesh bounds follow the posed skeleton; renderer bounds stay as fallback.
                var temp = new Mesh();
                // The temporary mesh is destroyed in every path through finally.
                try { sk.BakeMesh(temp); if (temp.vertexCount > 0) b = WorldBounds(sk.transform, temp.bounds); }
                catch (Exception ex) { Debug.LogWarning("[KA0959] BakeMesh fallback: " + ex.Message); }
                finally { UnityEngine.Object.Destroy(temp); }
            }
            else
            {
                // Other mesh renderers use their shared mesh bounds mapped through the transform;
                // renderer.bounds stays if there is no filter or mesh.
                var filter = r.GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null)
                    b = WorldBounds(r.transform, filter.sharedMesh.bounds);
            }
            // Near-zero bounds are skipped so they cannot drag the union toward a stray point.
            if (b.size.sqrMagnitude < 0.000001f) continue;
            if (!any) { result = b; any = true; } else result.Encapsulate(b);
        }
        return any;
    }

    private static Bounds WorldBounds(Transform t, Bounds local)
    {
        // All eight corners of the local box are transformed, so rotation and scale yield an
        // axis-aligned world box that encloses the mesh.
        Vector3 min = local.min, max = local.max;
        var result = new Bounds(t.TransformPoint(min), Vector3.zero);
        for (int x = 0; x < 2; x++) for (int y = 0; y < 2; y++) for (int z = 0; z < 2; z++)
            result.Encapsulate(t.TransformPoint(new Vector3(x == 0 ? min.x : max.x, y == 0 ? min.y : max.y, z == 0 ? min.z : max.z)));
        return result;
    }

    /// <summary>
    /// Destroys both clones along with this component.
    /// </summary>
    private void OnDestroy() { for (int i = 0; i < 2; i++) Clear(i); }
}
