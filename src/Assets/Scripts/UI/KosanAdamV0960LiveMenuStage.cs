// ============================================================================
//  KosanAdamV0960LiveMenuStage.cs
//  KOŞAN ADAM — V0.9.60 / 0.9.61 live title-menu characters
//
//  The V0.9.59 low-angle camera exposed that its billboard SpriteManager
//  has no usable front image for the 2, 3 and 7 painted 2D portraits. This
//  file deliberately uses the proven V0.9.58 live-actor path instead of a
//  per-character billboard. The selected gameplay actor is cloned (or inline
//  assigned on exit), its scripts and gameplay renderers are disabled, and the
//  remaining visual model is centered in the already tuned perspective camera.
// ============================================================================

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Width-native menu stage. It owns only visual anchors and live menu actors,
/// so the gameplay camera, speed, roads and character controller are untouched.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(2400)] // after GameManager/UI, before scene logic and the final monitor
public sealed class KosanAdamV0960LiveMenuStage : MonoBehaviour
{
    /// <summary>
    /// Holds the state of one of the three menu positions: slot 0 is left, slot 1 is the selected
    /// character and slot 2 is right. This matches the order in which Show fills them.
    /// </summary>
    private sealed class Slot
    {
        /// <summary>
        /// The gameplay object that the menu visual is cloned from. It is kept across rebuilds so
        /// that RebuildSlot can recreate the clone.
        /// </summary>
        public GameObject source;
        /// <summary>
        /// A container created on every rebuild and parented under this stage. Destroying it
        /// removes the clone and everything under it in one call.
        /// </summary>
        public GameObject mount;
        /// <summary>
        /// The clone returned by the avatar factory. Every per-frame loop skips the slot while this
        /// is null.
        /// </summary>
        public GameObject actor;
        /// <summary>
        /// The motion controller's visual Animator if there is one, otherwise the first Animator
        /// under the clone. LateUpdate hands it to MaintainMenuRole every frame.
        /// </summary>
        public Animator menuAnimator;
        /// <summary>
        /// The visual child that receives the introFacingY local rotation, so the clone root keeps
        /// the canonical world facing.
        /// </summary>
        public Transform animatedRoot;
        public Quaternion facing;
        /// <summary>
        /// The clone's scale right after creation. ApplyScreenPresentation resets to it before
        /// measuring, so fitted multipliers replace each other instead of multiplying frame after
        /// frame.
        /// </summary>
        public Vector3 baseScale;
        /// <summary>
        /// The bottom-centre of the clone's combined renderer bounds, stored in the clone's local
        /// space and captured once at rebuild. Place uses it as the point that must land on the
        /// road.
        /// </summary>
        public Vector3 localFoot;
        public bool validFoot;
        /// <summary>
        /// Collected including inactive children. TryBounds later drops those that are disabled or
        /// inactive in the hierarchy.
        /// </summary>
        public Renderer[] cachedRenderers;
        /// <summary>
        /// Humanoid foot and toe bones, resolved lazily. They stay null for non-humanoid rigs.
        /// </summary>
        public Transform leftFoot, rightFoot, leftToes, rightToes;
        /// <summary>
        /// -1 marks an empty slot. RebuildSlot builds nothing for a negative index.
        /// </summary>
        public int index = -1;
        /// <summary>
        /// Distance subtracted below the lowest foot bone. DestroyVisual restores this default, and
        /// RebuildSlot may replace it with a clamped value from the foot-contact component.
        /// </summary>
        public float soleThickness = 0.045f;
        public bool bonesReady;
        public bool reportedBones;
        public bool reportedBoundsFallback;
        /// <summary>
        /// Next unscaled time at which the debug foot-contact log for this slot may print again.
        /// </summary>
        public float nextContactLog;
    }

    private GameManager game;
    private KosanAdamV094ProjectConfig config;
    private GameObject[] canonicalActors;
    private Quaternion[] canonicalFacings;
    /// <summary>
    /// Exactly three slots, indexed left, selected and right. Every loop and bounds check uses
    /// slots.Length.
    /// </summary>
    private readonly Slot[] slots = { new Slot(), new Slot(), new Slot() };

    /// <summary>
    /// The layout settings revision that the current scale fit was computed for. It is -1 when no
    /// settings were active, and LateUpdate re-fits whenever the active revision differs.
    /// </summary>
    private int appliedLayoutRevision = -1;
    /// <summary>
    /// NaN means the camera has not been re-centred since the last RestoreCamera.
    /// ConfigureLandscapeCamera uses it to log and mark the layout dirty only once.
    /// </summary>
    private float lastMenuPanX = float.NaN;

    /// <summary>
    /// The camera the menu is drawn through this frame. originalCamera is the one whose FOV or size
    /// was changed and must be given back.
    /// </summary>
    private Camera menuCamera;
    private Camera originalCamera;
    private bool cameraZoomed;
    private bool orthographic;
    /// <summary>
    /// Screen size, safe area and ratios at the last scale fit. LateUpdate compares them to decide
    /// when ApplyScreenPresentation must run again.
    /// </summary>
    private int lastWidth = -1, lastHeight = -1;
    private float lastZoom = -1f, lastSideRatio = -1f, lastCenterRatio = -1f;
    private bool menuVisible;
    /// <summary>
    /// Holds the field of view or the orthographic size, depending on the orthographic flag
    /// captured at the same moment.
    /// </summary>
    private float originalCameraValue;
    private Vector3 originalCameraPosition;
    private Rect lastSafeArea;
    /// <summary>
    /// Starts true so that the first visible LateUpdate performs a full scale fit.
    /// </summary>
    private bool layoutDirty = true;
    private bool cameraWarning;

    // Final MENU-only foothold. This is applied after the live actor animator
    // and never reads or writes the gameplay floor/terrain.
    [SerializeField] private float fallbackRoadY = 0.0f;
    /// <summary>
    /// The cached road height, resampled at most every 0.25 s of unscaled time.
    /// </summary>
    private float roadY;
    private float nextRoadSample;
    private bool roadSampled;
    private bool warnedRoadFallback;
    /// <summary>
    /// One flag per slot, so each portrait road-bound warning prints at most once.
    /// </summary>
    private readonly bool[] warnedOutsideStreet = new bool[3];
    /// <summary>
    /// Reused hit buffer for RaycastNonAlloc. Hits beyond 48 are dropped rather than allocating.
    /// </summary>
    private readonly RaycastHit[] roadHits = new RaycastHit[48];
    /// <summary>
    /// Small lift added above the road height so soles sit just on the surface.
    /// </summary>
    private const float MenuSoleGap = 0.015f;
    private LineRenderer selectedRing;
    private LineRenderer selectedHalo;
    private Material ringMaterial;
    private Material haloMaterial;

    /// <summary>Preserve each project's inline live-clone rotation.
    /// No forced cinematic facing is used.</summary>
    public void SetCanonicalFacings(GameObject[] actors, Quaternion[] facings)
    {
        // Only the array references are stored. OriginalFacing later pairs the two arrays by
        // index.
        canonicalActors = actors;
        canonicalFacings = facings;
    }

    public void Initialize(GameManager owner, KosanAdamV094ProjectConfig projectConfig)
    {
        // The owner is used later for the player transform, the running state and introFacingY.
        game = owner;
        config = projectConfig;
        // Activation happens only when the title screen is shown.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows or hides the whole stage. Repeated calls with the same value return at once, so the
    /// slots are not rebuilt twice.
    /// </summary>
    public void SetMenuVisible(bool show)
    {
        if (menuVisible == show) return;
        menuVisible = show;
        if (!show)
        {
            // On hide, the highlight, camera and clones are torn down before deactivation, so
            // nothing remains parented under an inactive stage.
            DestroySelectionHighlight();
            RestoreCamera();
            for (int i = 0; i < slots.Length; i++) DestroySlot(i);
            gameObject.SetActive(false);
        }
        else
        {
            // The stage is activated before the rebuild so that the mounts created under it can
            // become active in the hierarchy.
            gameObject.SetActive(true);
            // Slots whose source or index were recorded by Show while hidden are built now.
            for (int i = 0; i < slots.Length; i++) RebuildSlot(i);
            CreateSelectionHighlight();
            // Forces the next LateUpdate to re-fit scales for the new clones.
            layoutDirty = true;
        }
    }

    // The old UI legacy and unused card rects remain in the API for safe
    // callers; the 3D actors intentionally share one foot-anchor state only.
    public void Show(int selectedIndex, GameObject selected,
                     int leftIndex, GameObject left, RectTransform unusedLeft,
                     int rightIndex, GameObject right, RectTransform unusedRight)
    {
        // Arrays in slot order, so slot 0 gets the left character, slot 1 the selected one and
        // slot 2 the right one.
        int[] idx = { leftIndex, selectedIndex, rightIndex };
        GameObject[] src = { left, selected, right };
        for (int s = 0; s < 3; s++)
        {
            // A slot is rebuilt only when its index or source object changed, so repeated Show
            // calls with the same selection cost nothing.
            if (slots[s].index != idx[s] || slots[s].source != src[s])
            {
                slots[s].index = idx[s];
                slots[s].source = src[s];
                // While hidden, only the choice is recorded. SetMenuVisible(true) builds it later.
                if (menuVisible) RebuildSlot(s);
                layoutDirty = true;
            }
        }
    }

    /// <summary>
    /// Finds the facing registered for this exact object by reference equality, scanning only up to
    /// the shorter of the two arrays. If none is found it uses the source's current world rotation,
    /// or identity for a null source.
    /// </summary>
    private Quaternion OriginalFacing(GameObject source)
    {
        if (canonicalActors != null && canonicalFacings != null)
        {
            int n = Mathf.Min(canonicalActors.Length, canonicalFacings.Length);
            for (int i = 0; i < n; i++)
                if (canonicalActors[i] == source) return canonicalFacings[i];
        }
        return source != null ? source.transform.rotation : Quaternion.identity;
    }

    /// <summary>
    /// Recreates the clone for one slot from its recorded source and index. After this call the
    /// slot is either fully built, or left with a null actor that every loop skips.
    /// </summary>
    private void RebuildSlot(int i)
    {
        // Source and index are saved before DestroyVisual clears the per-visual state.
        GameObject source = slots[i].source;
        int index = slots[i].index;
        DestroyVisual(i);
        slots[i].source = source;
        slots[i].index = index;
        // Hidden, sourceless or negative-index slots stay empty.
        if (!menuVisible || source == null || index < 0) return;

        Slot s = slots[i];
        // Mount names follow the slot: 1 is selected, 0 is left, anything else is right.
        s.mount = new GameObject(i == 1 ? "KA0962_Selected"
                                 : (i == 0 ? "KA0962_Left" : "KA0962_Right"));
        s.mount.transform.SetParent(transform, false);
        // Populate while inactive: OnEnable/hierarchy callbacks are deferred,
        // giving the existing controller one exact relocation path.
        s.mount.SetActive(false);
        // The factory builds the clone under the still-inactive mount.
        s.actor = KosanAdamV0960AvatarFactory.MakeMenuVisual(source, s.mount.transform, game);
        if (s.actor == null)
        {
            // Also removes the empty mount so a failed build leaves no stray object.
            DestroyVisual(i);
            return;
        }
        s.facing = OriginalFacing(source);
        s.actor.transform.rotation = s.facing;
        // Captured before any menu scaling is applied.
        s.baseScale = s.actor.transform.localScale;
        // Includes inactive children, because the mount is still inactive at this point.
        KosanAdamV0956Motion motion = s.actor.GetComponentInChildren<KosanAdamV0956Motion>(true);
        // Isolate the menu facing on the motion controller's visual child so
        // the actor root and humanoid bones remain untouched.
        s.animatedRoot = motion != null && motion.visual != null
            ? motion.visual.transform
            : null;
        // Activated before the Animator is looked up and before the menu animation starts,
        // following the rule stated just below.
        s.mount.SetActive(true);
        // The gameplay controller must enter the hierarchy before we touch
        // the Animator/root; otherwise no hook has been attached yet.
        s.menuAnimator = motion != null && motion.visual != null
            ? motion.visual
            : s.actor.GetComponentInChildren<Animator>(true);
        // ForceFacing runs after the animation is started so that the menu facing is the last
        // rotation written.
        KosanAdamV0960AvatarFactory.StartMenuAnimation(s.actor, game);
        ForceFacing(s);
        s.cachedRenderers = s.actor.GetComponentsInChildren<Renderer>(true);
        KosanAdamV0956FootContact foot = s.actor.GetComponentInChildren<KosanAdamV0956FootContact>(true);
        // The component's value is clamped to 0.01–0.12 m, so for example 0.2 becomes 0.12.
        if (foot != null)
            s.soleThickness = Mathf.Clamp(foot.approximateSoleThickness, 0.01f, 0.12f);
        // This may fail if the Animator is not initialized yet. SampleActualSoles retries every
        // frame.
        ResolveFootBones(s);
        if (TryBounds(s.cachedRenderers, out Bounds b))
        {
            // Converts the world bottom-centre of the bounds into actor local space. Place can
            // then move that exact point onto the target after any rotation or scale.
            s.localFoot = s.actor.transform.InverseTransformPoint(
                new Vector3(b.center.x, b.min.y, b.center.z));
            s.validFoot = true;
        }
        else
        {
            // Without bounds, Place puts the actor's pivot itself on the target.
            Debug.LogWarning("[KA0962] MENU mesh unavailable: " + source.name, source);
        }
        layoutDirty = true;
    }

    /// <summary>
    /// Removes the clone but keeps the slot's index and source. Deactivating first hides the mount
    /// at once, since Unity performs Destroy only at the end of the frame.
    /// </summary>
    private void DestroyVisual(int i)
    {
        Slot s = slots[i];
        if (s.mount != null)
        {
            s.mount.SetActive(false);
            Destroy(s.mount); // destroys the single behind-world visual clone
        }
        s.actor = null;
        s.mount = null;
        s.menuAnimator = null;
        s.animatedRoot = null;
        s.cachedRenderers = null;
        s.validFoot = false;
        // Bones and flags are reset so the next clone resolves and reports its own rig.
        s.leftFoot = s.rightFoot = s.leftToes = s.rightToes = null;
        s.bonesReady = s.reportedBones = s.reportedBoundsFallback = false;
        s.soleThickness = 0.045f;
        s.nextContactLog = 0f;
    }

    /// <summary>
    /// Clears the slot completely, so a later Show with the same values still rebuilds it.
    /// </summary>
    private void DestroySlot(int i)
    {
        DestroyVisual(i);
        slots[i].index = -1;
        slots[i].source = null;
    }

    /// <summary>
    /// Prefers Camera.main when it is active and renders to the screen. Otherwise it takes the
    /// first such camera in allCameras, and returns null if none qualifies.
    /// </summary>
    private Camera FindCamera()
    {
        Camera cam = Camera.main;
        if (cam != null && cam.isActiveAndEnabled && cam.targetTexture == null) return cam;
        Camera[] all = Camera.allCameras;
        for (int i = 0; i < all.Length; i++)
            if (all[i] != null && all[i].isActiveAndEnabled && all[i].targetTexture == null)
                return all[i];
        return null;
    }

    /// <summary>
    /// The menu zoom factor is clamped to 1–1.16, with 1.08 used when there is no config.
    /// </summary>
    private float ZoomValue => config != null ? Mathf.Clamp(config.menuCameraZoom, 1f, 1.16f) : 1.08f;
    private float SideRatio => 1f; // retained only for early diagnostic record shape; unused for 3D positioning
    /// <summary>
    /// Read only for change detection against lastCenterRatio.
    /// </summary>
    private float CenterRatio => config != null ? Mathf.Clamp(config.menuCenterScreenHeight, 0.18f, 0.43f) : 0.30f;
    /// <summary>
    /// The extra size for the selected slot, clamped to 1–1.2 with 1.10 by default.
    /// </summary>
    private float SelectedBoost
    {
        get
        {
            float boost = Mathf.Clamp(config != null ? config.menuSelectedBoost : 1.10f, 1f, 1.20f);
            // Only in the scene named "Game_istiklal3d" is the boost raised by 12% and capped at
            // 1.3. For example, 1.10 becomes 1.232, and 1.20 gives 1.344, which is capped to 1.3.
            if (gameObject.scene.name != "Game_istiklal3d") return boost;
            return Mathf.Min(1.3f, boost * 1.12f);
        }
    }
    private float LandscapeRaise => config != null ? Mathf.Clamp(config.menuLandscapeRaiseScreen, 0f, 0.09f) : 0.035f;

    /// <summary>Per-project design compensation inside the guarded metre cap.</summary>
    private float DesignScale(Slot s)
    {
        // Looks up the character definition by the slot's index.
        KosanAdamV094ProjectConfig.CharacterDefinition c = config != null ? config.At(s.index) : null;
        return c == null ? 1f : Mathf.Clamp(c.menuVisualDesignScale <= 0f ? 1f : c.menuVisualDesignScale, 0.55f, 1.6f);
    }

    /// <summary>
    /// Narrows the camera's view once by ZoomValue while remembering the original value and
    /// position for RestoreCamera.
    /// </summary>
    private void ZoomForMenu(Camera camera)
    {
        if (camera == null) return;
        // If another camera was found after MENU was shown, first restore the
        // previous one and then apply the same vertical FOV zoom to the new one.
        if (cameraZoomed && originalCamera != camera) RestoreCamera();
        // Once zoomed, further calls do nothing, so the zoom is never applied on top of itself.
        if (cameraZoomed) return;
        originalCamera = camera;
        // ConfigureLandscapeCamera writes this position back every frame, and RestoreCamera writes
        // it back on exit.
        originalCameraPosition = camera.transform.position; // Do not alter the gameplay/camera pose.
        orthographic = camera.orthographic;
        originalCameraValue = orthographic ? camera.orthographicSize : camera.fieldOfView;
        float zoom = ZoomValue;
        if (orthographic)
            camera.orthographicSize = originalCameraValue / zoom;
        else
            camera.fieldOfView = 2f * Mathf.Atan(Mathf.Tan(originalCameraValue * Mathf.Deg2Rad * 0.5f) / zoom) * Mathf.Rad2Deg;
        cameraZoomed = true;
        lastZoom = zoom;
        layoutDirty = true;
    }

    /// <summary>
    /// Gives back the original size or FOV and position only if a zoom was applied and the camera
    /// still exists. It always clears the zoom state and the cached menu camera.
    /// </summary>
    private void RestoreCamera()
    {
        if (cameraZoomed && originalCamera != null)
        {
            if (orthographic) originalCamera.orthographicSize = originalCameraValue;
            else originalCamera.fieldOfView = originalCameraValue;
            originalCamera.transform.position = originalCameraPosition;
        }
        cameraZoomed = false;
        originalCamera = null;
        menuCamera = null;
        // NaN lets the next ConfigureLandscapeCamera log the centring and mark the layout dirty
        // again.
        lastMenuPanX = float.NaN;
    }

    /// <summary>
    /// Reapplied every frame because the menu animation may rotate the clone. The root gets the
    /// canonical world facing, and the visual child gets a pure yaw of introFacingY.
    /// </summary>
    private void ForceFacing(Slot s)
    {
        if (s.actor == null) return;
        s.actor.transform.rotation = s.facing;
        // Honor the project's introFacingY on the animated child only.
        if (s.animatedRoot != null && game != null)
            s.animatedRoot.localRotation = Quaternion.Euler(0f, game.introFacingY, 0f);
    }

    /// <summary>
    /// Highest walkable road surface under the cloned player, ignoring the
    /// animated actor itself. The downward ray stops before the player so a
    /// jump/fall animation cannot lift the menu characters.
    /// </summary>
    private bool RoadSurfaceAt(Vector3 playerPosition, out float y)
    {
        y = 0f;
        int count = Physics.RaycastNonAlloc(playerPosition + Vector3.up * 3f, Vector3.down,
                                            roadHits, 10f, ~0, QueryTriggerInteraction.Ignore);
        float mainGround = float.NegativeInfinity;
        float roadCandidate = float.NegativeInfinity;
        for (int i = 0; i < count; i++)
        {
            Collider c = roadHits[i].collider;
            // game.player is assumed non-null here. LateUpdate returns early without it.
            if (c == null || c.transform.IsChildOf(game.player.transform) || c.transform.IsChildOf(transform)) continue;
            if (roadHits[i].normal.y < 0.86f || roadHits[i].point.y > playerPosition.y + 0.3f) continue;
            // Colliders tagged Ground form their own group. The highest such hit is kept.
            if (c.CompareTag("Ground")) mainGround = Mathf.Max(mainGround, roadHits[i].point.y);
            else
            {
                string lowered = c.name.ToLowerInvariant();
                // Untagged colliders count only if their name contains one of these words and
                // their world bounds are at least 3 m in x and 4 m in z, which leaves out small
                // props.
                if ((lowered.Contains("road") || lowered.Contains("ground") || lowered.Contains("street") ||
                     lowered.Contains("pavement") || lowered.Contains("zemin") || lowered.Contains("floor") || lowered.Contains("sokak") || lowered.Contains("path")) &&
                    c.bounds.size.x >= 3f && c.bounds.size.z >= 4f)
                    roadCandidate = Mathf.Max(roadCandidate, roadHits[i].point.y);
            }
        }
        if (mainGround > float.NegativeInfinity || roadCandidate > float.NegativeInfinity)
        {
            // A Ground-tagged hit wins over any name-matched candidate, even a higher one.
            y = mainGround > float.NegativeInfinity ? mainGround : roadCandidate;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called several times per frame, so sampling is throttled to once per 0.25 s of unscaled
    /// time. A failed sample keeps the last good height, and only when nothing has ever been
    /// sampled is fallbackRoadY used and reported once.
    /// </summary>
    private float MenuRoadHeight()
    {
        if (roadSampled && Time.unscaledTime < nextRoadSample) return roadY;
        nextRoadSample = Time.unscaledTime + 0.25f;
        Vector3 p = game.player.transform.position;
        if (RoadSurfaceAt(p, out float y)) { roadY = y; roadSampled = true; return roadY; }
        if (!roadSampled)
        {
            roadY = fallbackRoadY;
            roadSampled = true;
            if (!warnedRoadFallback)
            {
                warnedRoadFallback = true;
                Debug.LogWarning("[KA0962A] No road collider sampled. Using MENU-only fallbackRoadY=" +
                                 fallbackRoadY.ToString("F3") + "; gameplay ground/physics unchanged", this);
            }
        }
        return roadY;
    }

    /// <summary>
    /// Landscape only when width exceeds height by more than 5%. For example, 1920x1080 is
    /// landscape, while 1134x1080 (exactly 1.05) is not.
    /// </summary>
    private static bool LandscapeLayout => Screen.width > Screen.height * 1.05f;

    /// <summary>
    /// A safe area smaller than 64 px in either dimension is replaced by the full screen. The
    /// Max(1, …) keeps the fallback size non-zero.
    /// </summary>
    private static Rect LayoutSafeArea
    {
        get
        {
            Rect safe = Screen.safeArea;
            if (safe.width < 64f || safe.height < 64f)
                safe = new Rect(0f, 0f, Mathf.Max(1, Screen.width), Mathf.Max(1, Screen.height));
            return safe;
        }
    }

    /// <summary>
    /// Screen anchors for the three feet. Portrait remains equally centered;
    /// landscape moves the supporting figures closer to the selected one.
    /// </summary>
    private static Vector2 MenuFootScreen(int slot)
    {
        Rect safe = LayoutSafeArea;
        bool landscape = LandscapeLayout;
        float normalized = landscape ? (slot == 1 ? 0.50f : (slot == 0 ? 0.29f : 0.71f))
                                     : (slot == 1 ? 0.50f : (slot == 0 ? 0.22f : 0.78f));
        float height = landscape ? 0.315f : 0.32f;
        return new Vector2(safe.x + safe.width * normalized, safe.y + safe.height * height);
    }

    /// <summary>
    /// Removes the nearest whole multiple of the spacing from x. For example, x = 5.3 with spacing
    /// 2 gives 5.3 - 3 * 2 = -0.7, so the result stays within half a spacing of zero.
    /// </summary>
    private static float StreetCenterX(Vector3 playerPosition, float spacing)
    {
        // Computing the street centre here keeps all three rays on one
        // deterministic street plane after player relocation/reset.
        return playerPosition.x - Mathf.Round(playerPosition.x / spacing) * spacing;
    }

    /// <summary>
    /// Runs every visible frame in both orientations. It puts the zoomed camera back at its
    /// recorded position, so the menu view never drifts sideways.
    /// </summary>
    private void ConfigureLandscapeCamera(float spacing)
    {
        if (menuCamera == null || !cameraZoomed) return; // never a second lateral pan
        menuCamera.transform.position = originalCameraPosition;
        // Only the first call after a restore logs and marks the layout dirty, because
        // lastMenuPanX then holds 0.
        if (float.IsNaN(lastMenuPanX) || Mathf.Abs(lastMenuPanX) > 0.001f)
        {
            lastMenuPanX = 0f;
            layoutDirty = true;
            // The camera stays centred on the street; a lateral pan would
            // leave a clearly empty right shoulder.
            Debug.Log("[KA0968] CAMERA CENTERED: menu pan disabled, original street retained", this);
        }
    }

    /// <summary>Screen slot to the vertical player/road plane.</summary>
    private Vector3 TargetFoot(int slot, float unusedLaneSpacing)
    {
        float y = MenuRoadHeight();
        Vector3 p = game.player.transform.position;
        p.y = y;
        // Default: one lane per slot around the street centre.
        PlayerController pc = game.player.GetComponent<PlayerController>();
        float defaultSpacing = 2.0f;
        // Lane spacing is the controller's laneSpacing but at least 1 m, or 2 m without a
        // controller.
        float spacing = pc != null ? Mathf.Max(1f, pc.laneSpacing) : defaultSpacing;
        float centreX = StreetCenterX(game.player.transform.position, spacing);
        p.x = centreX + (slot - 1) * spacing;
        if (menuCamera == null) return p;
        // In landscape all three figures share the depth found under the selected slot's screen
        // anchor, so they stand in one row across the street.
        if (LandscapeLayout)
        {
            Vector2 anchor = MenuFootScreen(1); // contact center, not the actor body rectangle
            Ray anchorRay = menuCamera.ScreenPointToRay(new Vector3(anchor.x, anchor.y, 0f));
            // A ray parallel to the road gives -1, which fails the range test and keeps the
            // default depth.
            float anchorDistance = Mathf.Abs(anchorRay.direction.y) > 0.0001f
                ? (y - anchorRay.origin.y) / anchorRay.direction.y : -1f;
            float depth = anchorDistance > menuCamera.nearClipPlane && anchorDistance < 120f
                          && !float.IsNaN(anchorDistance) && !float.IsInfinity(anchorDistance)
                ? anchorRay.GetPoint(anchorDistance).z : p.z;
            Vector3 anchorWorld = new Vector3(centreX, y, depth);
            KA10MenuLayoutSettings layout = KA10MenuLayoutSettings.Active;
            if (layout != null)
            {
                float rearToward = layout.landscape.charactersTowardCameraMeters;
                // Subtracting the camera's horizontal forward moves the anchor toward the camera
                // for a positive setting, without changing its height.
                Vector3 towardCamera = Vector3.ProjectOnPlane(menuCamera.transform.forward, Vector3.up).normalized;
                anchorWorld -= towardCamera * rearToward;
            }
            // Compute lateral member spacing after the depth adjustment and
            // clamp it to a range so two figures cannot overlap or be thrown
            // far outside the frame.
            float lateralSpacing = spacing;
            // Screen pixels covered by one metre along x at the anchor depth.
            float pixelPerWorld = Mathf.Abs(
                menuCamera.WorldToScreenPoint(anchorWorld + Vector3.right).x -
                menuCamera.WorldToScreenPoint(anchorWorld).x);
            if (pixelPerWorld > 0.01f)
            {
                // Aims for 21.5% of the safe width between neighbours, kept between 0.62 and 1
                // times the lane spacing. For example, with a 1920 px width (412.8 px), 300 px per
                // metre and spacing 2, the result is 1.376 m.
                float desiredLateralPixels = LayoutSafeArea.width * 0.215f;
                lateralSpacing = Mathf.Min(spacing,
                    Mathf.Max(spacing * 0.62f, desiredLateralPixels / pixelPerWorld));
            }
            return anchorWorld + Vector3.right * ((slot - 1) * lateralSpacing);
        }
        // In portrait each slot casts its own screen anchor onto the road plane. Parallel rays,
        // hits before the near plane or beyond 120 m, and non-finite results fall back to the lane
        // position.
        Vector2 screenFoot = MenuFootScreen(slot);
        Ray ray = menuCamera.ScreenPointToRay(new Vector3(screenFoot.x, screenFoot.y, 0f));
        if (Mathf.Abs(ray.direction.y) < 0.0001f) return p;
        float distance = (y - ray.origin.y) / ray.direction.y;
        if (distance < menuCamera.nearClipPlane || distance > 120f ||
            float.IsNaN(distance) || float.IsInfinity(distance)) return p;
        Vector3 onRoadPlane = ray.GetPoint(distance);
        if (float.IsNaN(onRoadPlane.x) || float.IsNaN(onRoadPlane.z) ||
            float.IsInfinity(onRoadPlane.x) || float.IsInfinity(onRoadPlane.z)) return p;

        // Portrait keeps the feet within a little more than one lane of the
        // street centre.
        float min = centreX - spacing * 1.08f;
        float max = centreX + spacing * 1.08f;
        float rawX = onRoadPlane.x;
        onRoadPlane.x = Mathf.Clamp(onRoadPlane.x, min, max);
        if (Mathf.Abs(rawX - onRoadPlane.x) > 0.25f && !warnedOutsideStreet[slot])
        {
            warnedOutsideStreet[slot] = true;
            Debug.LogWarning("[KA0967] PORTRAIT ROAD BOUND slot=" + slot +
                             " rawX=" + rawX.ToString("F2") + " roadX=" + onRoadPlane.x.ToString("F2"), this);
        }
        return onRoadPlane;
    }

    /// <summary>Diagnostic/visual rectangle of one actual live actor.</summary>
    public bool TryGetActorScreenRect(int slot, out Rect rect)
    {
        rect = default(Rect);
        if (!menuVisible || menuCamera == null || slot < 0 || slot >= slots.Length || slots[slot].actor == null) return false;
        if (!TryBounds(slots[slot].cachedRenderers, out Bounds b)) return false;
        Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity), max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
        for (int i = 0; i < 8; i++)
        {
            Vector3 w = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            Vector3 sp = menuCamera.WorldToScreenPoint(w);
            if (sp.z <= 0f) return false;
            min = Vector2.Min(min, new Vector2(sp.x, sp.y)); max = Vector2.Max(max, new Vector2(sp.x, sp.y));
        }
        rect = Rect.MinMaxRect(Mathf.Max(0f, min.x - 8f), Mathf.Max(0f, min.y - 8f), Mathf.Min(Screen.width, max.x + 8f), Mathf.Min(Screen.height, max.y + 8f));
        return rect.width > 0f && rect.height > 0f;
    }

    /// <summary>Measured menu actor, distinct from the target triangle.</summary>
    public bool TryGetActualMenuSlotScreen(int slot, out Vector2 screen)
    {
        screen = Vector2.zero;
        if (!menuVisible || menuCamera == null || slot < 0 || slot >= slots.Length || slots[slot].actor == null) return false;
        Vector3 p = menuCamera.WorldToScreenPoint(slots[slot].actor.transform.position);
        if (p.z <= 0f) return false;
        screen = new Vector2(p.x, p.y);
        return true;
    }

    /// <summary>
    /// Logs the screen gap between neighbouring landscape target feet. The pass threshold is 7.5%
    /// of the safe width, for example 144 px at 1920 px.
    /// </summary>
    private void LogLandscapeSpacing(float spacing)
    {
        if (!LandscapeLayout || menuCamera == null) return;
        Vector3 left = TargetFoot(0, spacing);
        Vector3 centre = TargetFoot(1, spacing);
        Vector3 right = TargetFoot(2, spacing);
        Vector3 leftScreen = menuCamera.WorldToScreenPoint(left);
        Vector3 centreScreen = menuCamera.WorldToScreenPoint(centre);
        Vector3 rightScreen = menuCamera.WorldToScreenPoint(right);
        float minGap = Mathf.Min(Mathf.Abs(centreScreen.x - leftScreen.x),
                                 Mathf.Abs(rightScreen.x - centreScreen.x));
        // A gap below the threshold is only reported, never corrected.
        bool passes = minGap >= LayoutSafeArea.width * 0.075f;
        Debug.Log((passes ? "[KA0967] LANDSCAPE LANES PASS" : "[KA0967] LANDSCAPE LANES TIGHT") +
                  " slotX=" + leftScreen.x.ToString("F0") + "," + centreScreen.x.ToString("F0") + "," + rightScreen.x.ToString("F0") +
                  " worldX=" + left.x.ToString("F2") + "," + centre.x.ToString("F2") + "," + right.x.ToString("F2") +
                  " sharedZ=" + centre.z.ToString("F2") + " minGapPx=" + minGap.ToString("F0"), this);
    }

    /// <summary>
    /// Screen position of the target foot contact point of a menu slot.
    /// </summary>
    public bool TryGetVisualFootScreenPoint(int slot, out Vector2 screen)
    {
        screen = Vector2.zero;
        if (!menuVisible || menuCamera == null || slot < 0 || slot >= slots.Length ||
            slots[slot].actor == null || game == null || game.player == null) return false;
        PlayerController pc = game.player.GetComponent<PlayerController>();
        float spacing = pc != null ? Mathf.Max(0.1f, pc.laneSpacing) : 1.75f;
        Vector3 idealFoot = TargetFoot(slot, spacing);
        Vector3 p = menuCamera.WorldToScreenPoint(idealFoot);
        if (p.z <= 0f) return false;
        screen = new Vector2(p.x, p.y);
        return true;
    }

    /// <summary>
    /// Moves the clone so its stored bottom-centre lands on desiredFoot. TransformVector includes
    /// the current rotation and scale, so for example a local foot of (0, -0.9, 0) at scale 1.2
    /// lifts the pivot 1.08 m above the target.
    /// </summary>
    private void Place(Slot s, Vector3 desiredFoot)
    {
        if (s.actor == null) return;
        s.actor.transform.position = s.validFoot
            ? desiredFoot - s.actor.transform.TransformVector(s.localFoot)
            : desiredFoot; // still vertically on the same plane if bounds failed
    }

    /// <summary>
    /// Combines the world bounds of enabled, active mesh and skinned renderers. It returns false
    /// when none qualifies, including for a null array.
    /// </summary>
    private static bool TryBounds(Renderer[] renderers, out Bounds all)
    {
        all = default(Bounds);
        bool any = false;
        if (renderers == null) return false;
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer r = renderers[i];
            if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
            if (!(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
            Bounds b = r.bounds;
            // World bounds are in metres. Reject invalid/degenerate bounds
            // so one bad child cannot distort the combined bounds.
            if (float.IsNaN(b.size.y) || float.IsInfinity(b.size.y) || b.size.sqrMagnitude < 1e-6f) continue;
            if (!any) { all = b; any = true; } else all.Encapsulate(b);
        }
        return any;
    }

    /// <summary>
    /// Fetches a fresh renderer list on every call instead of using the slot's cache.
    /// </summary>
    private static bool TryBounds(GameObject actor, out Bounds all)
    {
        return TryBounds(actor != null ? actor.GetComponentsInChildren<Renderer>(true) : null, out all);
    }

    /// <summary>
    /// Needs the first Animator under the clone, initialized and with a valid humanoid avatar. Both
    /// feet are required, the toes are optional, and the readiness log prints once per clone.
    /// </summary>
    private void ResolveFootBones(Slot s)
    {
        if (s.bonesReady || s.actor == null) return;
        Animator animator = s.actor.GetComponentInChildren<Animator>(true);
        if (animator == null || !animator.isInitialized || animator.avatar == null ||
            !animator.avatar.isValid || !animator.avatar.isHuman) return;
        s.leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        s.rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
        s.leftToes = animator.GetBoneTransform(HumanBodyBones.LeftToes);
        s.rightToes = animator.GetBoneTransform(HumanBodyBones.RightToes);
        s.bonesReady = s.leftFoot != null && s.rightFoot != null;
        if (s.bonesReady && !s.reportedBones)
        {
            s.reportedBones = true;
            Debug.Log("[KA0962B] HUMANOID FOOT CONTACT ready actor=" + s.actor.name +
                      " soles=" + s.soleThickness.ToString("F3") + " toes=" +
                      (s.leftToes != null && s.rightToes != null), s.actor);
        }
    }

    /// <summary>
    /// The contact height is the lowest foot or toe bone minus the sole thickness. For example,
    /// feet at 0.08, toes at 0.03 and a 0.045 sole give -0.015.
    /// </summary>
    private bool SampleActualSoles(Slot s, out float bottom)
    {
        bottom = 0f;
        if (!s.bonesReady) ResolveFootBones(s);
        if (!s.bonesReady) return false;
        bottom = Mathf.Min(s.leftFoot.position.y, s.rightFoot.position.y);
        if (s.leftToes != null) bottom = Mathf.Min(bottom, s.leftToes.position.y);
        if (s.rightToes != null) bottom = Mathf.Min(bottom, s.rightToes.position.y);
        bottom -= s.soleThickness;
        return !float.IsNaN(bottom) && !float.IsInfinity(bottom);
    }

    /// <summary>
    /// Shifts the clone vertically so its lowest contact sits MenuSoleGap above desiredY. Bones are
    /// preferred, with the render bounds bottom as a fallback.
    /// </summary>
    private void AlignFeetToRoad(Slot s, float desiredY)
    {
        if (s.actor == null) return;
        bool actualFeet = SampleActualSoles(s, out float bottom);
        if (!actualFeet)
        {
            // Bounds include clothing and arms, so they are only a last-resort
            // diagnostic fallback. A blank mesh set returns no valid contact.
            if (!TryBounds(s.cachedRenderers, out Bounds b)) return;
            bottom = b.min.y;
            // The bounds warning waits until after frame 5 and prints once per clone.
            if (!s.reportedBoundsFallback && Time.frameCount > 5)
            {
                s.reportedBoundsFallback = true;
                Debug.LogWarning("[KA0962B] Humanoid feet unavailable for " + s.actor.name +
                                 "; Renderer.bounds fallback is NOT guaranteed to touch ground. Set the character rig to Humanoid or inspect its foot anchors.", s.actor);
            }
        }
        // For example, road 0 and a bottom of -0.015 give a correction of 0.03 m upward.
        float correction = desiredY + MenuSoleGap - bottom; // correct arbitrary pivots/clips
        if (float.IsNaN(correction) || float.IsInfinity(correction)) return;
        // Shifts larger than 3 m are skipped and warned about on every call where they occur.
        if (Mathf.Abs(correction) > 3f)
        {
            Debug.LogWarning("[KA0962B] Extreme menu foot offset ignored name=" + s.actor.name +
                             " correction=" + correction.ToString("F3"), s.actor);
            return;
        }
        s.actor.transform.position += Vector3.up * correction;
        // In debug builds a bone-based contact is logged at most every 3 s of unscaled time per
        // slot.
        if (Debug.isDebugBuild && actualFeet && Time.unscaledTime >= s.nextContactLog)
        {
            s.nextContactLog = Time.unscaledTime + 3f;
            Debug.Log("[KA0962B] FOOT actor=" + s.actor.name + " roadY=" +
                      desiredY.ToString("F3") + " lowestBoneSoleY=" + bottom.ToString("F3") +
                      " correctionY=" + correction.ToString("F3") + " after=" + (bottom + correction).ToString("F3"), s.actor);
        }
    }

    /// <summary>
    /// Screen-space height of the clone's world bounds box. It returns -1 without bounds or camera,
    /// or when any corner is within 0.001 of the camera plane or behind it.
    /// </summary>
    private float ProjectedHeightPx(GameObject actor)
    {
        if (!TryBounds(actor, out Bounds b) || menuCamera == null) return -1f;
        float minY = float.PositiveInfinity, maxY = float.NegativeInfinity;
        for (int i = 0; i < 8; i++)
        {
            Vector3 w = new Vector3((i & 1) == 0 ? b.min.x : b.max.x,
                                    (i & 2) == 0 ? b.min.y : b.max.y,
                                    (i & 4) == 0 ? b.min.z : b.max.z);
            Vector3 proj = menuCamera.WorldToScreenPoint(w);
            if (proj.z <= 0.001f) return -1f;
            minY = Mathf.Min(minY, proj.y);
            maxY = Mathf.Max(maxY, proj.y);
        }
        return maxY - minY;
    }

    /// <summary>
    /// Same corner projection as the height, measured along screen x.
    /// </summary>
    private float ProjectedWidthPx(GameObject actor)
    {
        if (!TryBounds(actor, out Bounds b) || menuCamera == null) return -1f;
        float minX = float.PositiveInfinity, maxX = float.NegativeInfinity;
        for (int i = 0; i < 8; i++)
        {
            Vector3 w = new Vector3((i & 1) == 0 ? b.min.x : b.max.x,
                                    (i & 2) == 0 ? b.min.y : b.max.y,
                                    (i & 4) == 0 ? b.min.z : b.max.z);
            Vector3 proj = menuCamera.WorldToScreenPoint(w);
            if (proj.z <= 0.001f) return -1f;
            minX = Mathf.Min(minX, proj.x); maxX = Mathf.Max(maxX, proj.x);
        }
        return maxX - minX;
    }

    /// <summary>
    /// Uses the visible static mesh as the measuring ruler. That baseline is
    /// never written back to the avatar and therefore cannot compound frame
    /// to frame.
    /// </summary>
    private static bool TryStaticVisibleMeshHeight(Slot s, out float worldHeight)
    {
        return KosanAdamV0964RestMeshHeight.TryMeasure(s != null ? s.actor : null, out worldHeight, true);
    }

    /// <summary>
    /// The static visible mesh height is preferred, and the humanoid bone height is the fallback.
    /// method names the ruler that was used for the log.
    /// </summary>
    private bool TryStableMenuHeight(Slot s, out float worldHeight, out string method, out float boneHeight)
    {
        worldHeight = boneHeight = 0f;
        method = "NONE";
        bool bonesValid = KosanAdamV0963StableHeight.TryMeasure(
            s.actor != null ? s.actor.GetComponentInChildren<Animator>(true) : null, out boneHeight);
        if (TryStaticVisibleMeshHeight(s, out float staticHeight))
        {
            worldHeight = staticHeight;
            method = "STATIC_MESH";
            return true;
        }
        if (bonesValid)
        {
            // Anatomy ruler from the humanoid bones.
            worldHeight = boneHeight;
            method = "ANATOMY_FALLBACK";
            return true;
        }
        return false;
    }

    /// <summary>
    /// Pixel length of a vertical segment of the given height standing on the ground point. It
    /// returns -1 if either end is at or behind the camera.
    /// </summary>
    private float ProjectedBodyHeightPx(float bodyWorldHeight, Vector3 ground)
    {
        if (menuCamera == null || bodyWorldHeight <= 0f) return -1f;
        Vector3 g = menuCamera.WorldToScreenPoint(ground);
        Vector3 head = menuCamera.WorldToScreenPoint(ground + Vector3.up * bodyWorldHeight);
        if (g.z <= 0.001f || head.z <= 0.001f) return -1f;
        return Mathf.Abs(head.y - g.y);
    }

    /// <summary>
    /// The full scale fit for every live clone. Each one is reset to its base scale, placed and
    /// grounded, measured, then rescaled to a pixel height derived from its metre height, and
    /// placed and grounded again. Finally the screen state is recorded so LateUpdate skips the fit
    /// until something changes.
    /// </summary>
    private void ApplyScreenPresentation(float spacing)
    {
        Rect safe = LayoutSafeArea;
        float h = safe.height;
        bool landscape = LandscapeLayout;
        // The metre height is the primary character-height contract. Gameplay
        // remains untied: this scales only the cloned MENU actor.
        float maxSlotHeight = Mathf.Max(65f, h * 0.255f);
        for (int i = 0; i < slots.Length; i++)
        {
            Slot s = slots[i];
            if (s.actor == null) continue;
            ForceFacing(s);
            // Measurement always starts from the base scale, so the resulting multiplier is
            // absolute.
            s.actor.transform.localScale = s.baseScale;
            // desired is used both for placement and as the foot of the projected height segment.
            Vector3 desired = TargetFoot(i, spacing);
            Place(s, desired);
            AlignFeetToRoad(s, MenuRoadHeight());
            // Measure at the base scale. No gameplay Animator normalisation
            // is involved.
            float rest;
            string ruler;
            float bonePx;
            float pixels = -1f;
            // With a static or bone ruler, the metre height is projected at the target foot.
            // Otherwise the live pose bounds are measured and warned about on every fit.
            if (TryStableMenuHeight(s, out rest, out ruler, out bonePx))
                pixels = ProjectedBodyHeightPx(rest, desired);
            else
            {
                ruler = "LIVE_BOUNDS_FALLBACK";
                pixels = ProjectedHeightPx(s.actor);
                Debug.LogWarning("[KA0969] STATIC MENU MESH unavailable id=" +
                                 (s.source != null ? s.source.name : "none") + "; one-shot pose fallback", s.actor);
            }
            if (pixels > 1f && !float.IsNaN(pixels) && !float.IsInfinity(pixels))
            {
                KosanAdamV094ProjectConfig.CharacterDefinition definition =
                    config != null ? config.At(s.index) : null;
                KA10MenuLayoutSettings layout = KA10MenuLayoutSettings.Active;
                // The definition's gameplay height can be replaced by the layout's menu height.
                // Anything outside 0.4–2.5 m, or non-finite, falls back to 1.72.
                float target = definition != null ? definition.gameplayHeightMeters : 1.72f;
                if (definition != null && layout != null) target = layout.MenuHeight(definition.id, target);
                if (target < 0.4f || target > 2.5f || float.IsNaN(target) || float.IsInfinity(target)) target = 1.72f;
                float designScale = DesignScale(s);
                float selectedBoost = i == 1 ? SelectedBoost : 1f;
                // For example, 275.4 px, 1.72 m, design 1 and selected boost 1.10 give 302.9 px,
                // which is then capped at 40% of the safe height (432 px at 1080).
                float desiredTotalPx = maxSlotHeight * (target / 1.72f) *
                                       designScale * selectedBoost;
                float maxTotalPx = h * 0.40f;
                desiredTotalPx = Mathf.Min(desiredTotalPx, maxTotalPx);
                // A valid but non-humanoid avatar is treated as a generic role.
                Animator menuAnimator = s.actor.GetComponentInChildren<Animator>(true);
                // Only an Animator with a valid non-human avatar counts as generic. A missing
                // Animator or an invalid avatar uses the humanoid scale.
                bool genericMenuRole = menuAnimator != null && menuAnimator.avatar != null &&
                    menuAnimator.avatar.isValid && !menuAnimator.avatar.isHuman;
                KA10MenuLayoutSettings.Orientation orientation =
                    layout != null ? layout.For(landscape) : null;
                float globalScale = orientation != null
                    ? (genericMenuRole ? orientation.genericCharacterScale
                                       : orientation.humanoidCharacterScale)
                    : 1f;
                if (layout != null && definition != null)
                    globalScale *= layout.CharacterScale(definition.id, landscape);
                desiredTotalPx *= globalScale;
                // Generic roles get a conservative height ceiling of
                // 0.205 * safe height and a width ruler, so arms and weapons
                // cannot dominate the MENU frame.
                if (genericMenuRole)
                {
                    // For example, at a safe height of 1080 a generic figure is held to at most
                    // 221.4 px.
                    desiredTotalPx = Mathf.Min(desiredTotalPx, h * 0.205f * Mathf.Min(1f, globalScale));
                }
                // For example, a target of 302.9 px over a measured 250 px gives 1.212. The result
                // always stays within 0.08–12.
                float desiredScale = Mathf.Clamp(desiredTotalPx / pixels, 0.08f, 12f);
                if (genericMenuRole)
                {
                    // The width is measured while the clone is still at its base scale, so the
                    // ratio applies directly to baseScale.
                    float restWidth = ProjectedWidthPx(s.actor);
                    if (restWidth > 1f && !float.IsNaN(restWidth) && !float.IsInfinity(restWidth))
                    {
                        // The width limit is 16.5% of the safe width in landscape (316.8 px at
                        // 1920) and 25.5% in portrait, scaled down by a global scale below 1.
                        float maxWidth = safe.width * (landscape ? 0.165f : 0.255f);
                        maxWidth *= Mathf.Min(1f, globalScale);
                        desiredScale = Mathf.Min(desiredScale, maxWidth / restWidth);
                    }
                    desiredScale = Mathf.Clamp(desiredScale, 0.08f, 12f);
                }
                s.actor.transform.localScale = s.baseScale * desiredScale;
                // The scale changed the world offset of the foot point, so placement and grounding
                // are repeated.
                Place(s, desired);
                AlignFeetToRoad(s, MenuRoadHeight());
                Debug.Log("[KA0969] MENU METRE FIT slot=" + i +
                          " id=" + (definition != null ? definition.id : (s.source != null ? s.source.name : "none")) +
                          " meters=" + target.ToString("F2") + " restPx=" + pixels.ToString("F0") +
                          " finalPx=" + (pixels * desiredScale).ToString("F0") +
                          " multiplier=" + desiredScale.ToString("F3") +
                          " design=" + designScale.ToString("F2") +
                          " selectedBoost=" + selectedBoost.ToString("F2") +
                          " orientation=" + (landscape ? "LANDSCAPE" : "PORTRAIT") +
                          " ruler=" + ruler + " gameplay=UNTOUCHED", s.actor);
            }
        }
        // This logs only in landscape with a camera.
        LogLandscapeSpacing(spacing);
        layoutDirty = false;
        lastWidth = Screen.width;
        lastHeight = Screen.height;
        lastSafeArea = Screen.safeArea;
        lastSideRatio = SideRatio;
        lastCenterRatio = CenterRatio;
        // The revision applied here is compared in LateUpdate so that a settings edit triggers a
        // re-fit.
        appliedLayoutRevision = KA10MenuLayoutSettings.Active != null
            ? KA10MenuLayoutSettings.Active.revision : -1;
    }

    /// <summary>
    /// Builds the gold ring and its wider translucent halo once. It tries three shaders in turn,
    /// and if none is found it leaves both rings null, which the highlight code tolerates.
    /// </summary>
    private void CreateSelectionHighlight()
    {
        if (selectedRing != null) return;
        Shader sh = Shader.Find("Sprites/Default");
        if (sh == null) sh = Shader.Find("Universal Render Pipeline/Unlit");
        if (sh == null) sh = Shader.Find("Unlit/Color");
        if (sh == null) { Debug.LogWarning("[KA0964] Selection ring shader not available; selected label still shown", this); return; }
        ringMaterial = new Material(sh); haloMaterial = new Material(sh);
        // The colour is set only on shaders that expose _Color.
        if (ringMaterial.HasProperty("_Color")) ringMaterial.color = new Color(1f, .76f, .11f, 1f);
        if (haloMaterial.HasProperty("_Color")) haloMaterial.color = new Color(1f, .74f, .12f, .35f);
        selectedRing = NewRing("KA0964_Selected_GoldRing", ringMaterial, 0.055f);
        selectedHalo = NewRing("KA0964_Selected_Halo", haloMaterial, 0.11f);
    }

    /// <summary>
    /// Creates a 64-point closed world-space line under this stage, without shadows. Its points are
    /// written by DrawRing.
    /// </summary>
    private LineRenderer NewRing(string name, Material material, float width)
    {
        GameObject go = new GameObject(name); go.transform.SetParent(transform, false);
        LineRenderer lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = true; lr.loop = true; lr.positionCount = 64; lr.widthMultiplier = width;
        lr.numCornerVertices = 4; lr.material = material; lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; lr.receiveShadows = false;
        lr.startColor = lr.endColor = Color.white;
        return lr;
    }

    /// <summary>
    /// Shows the rings only while the selected slot has a clone. They are centred 4 cm above its
    /// target foot, with the halo 2 mm above the ring.
    /// </summary>
    private void PositionSelectionHighlight(float spacing)
    {
        bool visible = slots[1].actor != null && menuVisible;
        if (selectedRing != null) selectedRing.enabled = visible;
        if (selectedHalo != null) selectedHalo.enabled = visible;
        if (!visible) return;
        Vector3 c = TargetFoot(1, spacing) + Vector3.up * 0.04f;
        DrawRing(selectedRing, c, 0.46f); DrawRing(selectedHalo, c + Vector3.up * 0.002f, 0.52f);
    }

    /// <summary>
    /// Writes a horizontal circle in the XZ plane, one point every 5.625°.
    /// </summary>
    private static void DrawRing(LineRenderer line, Vector3 center, float radius)
    {
        if (line == null) return;
        for (int i = 0; i < 64; i++)
        {
            float a = i * Mathf.PI * 2f / 64f;
            line.SetPosition(i, center + new Vector3(Mathf.Cos(a) * radius, 0f, Mathf.Sin(a) * radius));
        }
    }

    /// <summary>
    /// Materials made with new Material are destroyed explicitly along with the ring objects.
    /// </summary>
    private void DestroySelectionHighlight()
    {
        if (selectedRing != null) Destroy(selectedRing.gameObject);
        if (selectedHalo != null) Destroy(selectedHalo.gameObject);
        if (ringMaterial != null) Destroy(ringMaterial);
        if (haloMaterial != null) Destroy(haloMaterial);
        selectedRing = selectedHalo = null; ringMaterial = haloMaterial = null;
    }

    /// <summary>
    /// Runs only while the menu is visible, the game is not running and a player exists. It keeps a
    /// screen camera, applies the zoom, and re-centres the camera. It then re-places every clone on
    /// its target foot each frame, and performs the full scale fit only when the layout is stale.
    /// </summary>
    private void LateUpdate()
    {
        if (!menuVisible || game == null || game.IsRunning || game.player == null) return;
        // Re-find the camera when the cached one is gone, disabled or renders to a texture.
        if (menuCamera == null || !menuCamera.isActiveAndEnabled || menuCamera.targetTexture != null)
            menuCamera = FindCamera();
        if (menuCamera == null)
        {
            if (!cameraWarning)
            {
                // Logged only once. Without a camera nothing is placed this frame.
                Debug.LogError("[KA0962] MENU camera unavailable", this);
                cameraWarning = true;
            }
            return;
        }
        // The inspector camera zoom wins if changed during a MENU debug session.
        if (cameraZoomed && Mathf.Abs(lastZoom - ZoomValue) > 0.001f)
        {
            // RestoreCamera clears menuCamera, so the camera is held across the call and the new
            // zoom is applied just after.
            Camera c = menuCamera; RestoreCamera(); menuCamera = c;
        }
        ZoomForMenu(menuCamera);
        PlayerController pc = game.player.GetComponent<PlayerController>();
        // At least 0.1 m, or 1.75 m without a controller. TargetFoot derives its own lane spacing.
        float spacing = pc != null ? Mathf.Max(0.1f, pc.laneSpacing) : 1.75f;
        ConfigureLandscapeCamera(spacing);
        // Placement and grounding repeat every frame because the running animation keeps moving
        // the bones and the facing.
        for (int i = 0; i < slots.Length; i++)
        {
            Slot s = slots[i];
            if (s.actor == null) continue;
            // Re-evaluate the menu animator role every MENU frame.
            KosanAdamV0960AvatarFactory.MaintainMenuRole(s.menuAnimator);
            ForceFacing(s);
            Place(s, TargetFoot(i, spacing));
            AlignFeetToRoad(s, MenuRoadHeight());
        }
        PositionSelectionHighlight(spacing);
        // A re-fit is triggered by a dirty flag, a change in screen size or safe area, a change in
        // the centre ratio, or a new layout settings revision.
        if (layoutDirty || lastWidth != Screen.width || lastHeight != Screen.height || lastSafeArea != Screen.safeArea ||
            Mathf.Abs(lastSideRatio - SideRatio) > 0.001f || Mathf.Abs(lastCenterRatio - CenterRatio) > 0.001f ||
            (KA10MenuLayoutSettings.Active != null && KA10MenuLayoutSettings.Active.revision != appliedLayoutRevision))
            ApplyScreenPresentation(spacing);
    }

    /// <summary>
    /// Deactivating the stage, including from SetMenuVisible(false), hands the camera back.
    /// </summary>
    private void OnDisable() { RestoreCamera(); }
    /// <summary>
    /// Cleans up all menu-owned objects and materials even if the stage is destroyed while visible.
    /// </summary>
    private void OnDestroy()
    {
        DestroySelectionHighlight();
        RestoreCamera();
        for (int i = 0; i < slots.Length; i++) DestroySlot(i);
    }
}
