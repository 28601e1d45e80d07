/*
 * Runs after default-order scripts and reshapes the camera pose already on the transform, plus its
 * field of view, each frame. On every Nth takeoff it plays a timed orbit shot around the runner.
 * In one named scene it can also end that orbit on a face close-up, and it plays a slide shot that
 * swings in front of the runner while overlap-box checks find no obstacle ahead; otherwise the
 * slide gets a small rear dip. Both shots then feed an additive FOV offset with the slide zoom and
 * the large-coin pulse. That offset is smoothed, clamped to 28–85 degrees and subtracted again on
 * disable. Timing comes from GameManager.Rc4Clock and Rc4Delta, not Unity's Time.
 */
using UnityEngine;

/// <summary>
/// KosanAdamV0933 gameplay-safe camera focus.
///
/// Adds brief FOV pulses for slides and large coins, an occasional jump orbit shot
/// and, on the Istiklal 3D track, a scripted slide shot.
///
/// The camera never changes collision, distance, speed, coin count, or score.
/// </summary>
[DefaultExecutionOrder(1000)]
[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public sealed class KosanAdamV0933CameraFocus : MonoBehaviour
{
    /// <summary>
    /// May be null: LateUpdate then treats the player as grounded and never starts either shot.
    /// </summary>
    public PlayerController runner;

    [Range(0f, 5f)]
    public float slideZoomDegrees = 1.7f;
    [Range(0f, 5f)]
    public float bigCoinZoomDegrees = 2f;
    [Range(0.1f, 0.8f)]
    public float pulseSeconds = 0.27f;
    [Range(3f, 20f)]
    public float smoothing = 10f;

    [Header("Fourth-jump cinematic - previous serialized Inspector values retained")]
    public bool enableOccasionalJumpOrbit = true;
    [Range(2, 8)]
    public int everyNthJump = 4;
    [Range(0f, 170f)]
    public float jumpOrbitYaw = 138f;
    [Range(0f, 0.5f)]
    public float jumpOrbitSideMeters = 0.12f;
    [Range(0.2f, 3f)]
    public float jumpOrbitSeconds = 2.0f;
    /// <summary>
    /// Clamped to 7–8.5 where it is used, so values below 7 act as 7.
    /// </summary>
    [Range(2f, 10f)]
    public float cinematicMaxDistance = 8.5f;

    [Header("V0942q - Wide cinematic framing (visual only)")]
    [Range(0f, 18f)]
    public float cinematicFovBonus = 10.5f;
    [Range(0f, 3f)]
    public float cinematicExtraDistance = 1.4f;
    [Range(0f, 1.5f)]
    public float cinematicExtraHeight = 0.45f;

    /// <summary>
    /// Yaw the jump orbit reaches at full shot, measured from straight behind the runner.
    /// </summary>
    private const float HeroYawDegrees = 118f;
    /// <summary>
    /// Both shots clamp the camera's world x to plus or minus this value.
    /// </summary>
    private const float SafeCameraX = 3.05f;
    /// <summary>
    /// Caps the coin zoom: the default slider value of 2 yields only 1.15 degrees.
    /// </summary>
    private const float BigCoinZoomCap = 1.15f;
    /// <summary>
    /// Caps the coin pulse length: min(0.27, 0.21) gives 0.21 seconds.
    /// </summary>
    private const float BigCoinPulseCap = 0.21f;

    /// <summary>
    /// Only ever increments; its remainder against everyNthJump decides which takeoff gets the
    /// orbit.
    /// </summary>
    private int jumpCount;
    /// <summary>
    /// Previous frame's grounded state, used to detect the takeoff edge.
    /// </summary>
    private bool wasGrounded = true;
    /// <summary>
    /// Set ten seconds in the past so the age check fails until the first orbit starts.
    /// </summary>
    private float orbitStarted = -10f;
    private float side = 1f;
    [Header("V094 centralized settings")]
    public KosanAdamV094ProjectConfig projectConfig;
    public KosanAdamV094CinematicTime cinematicTime;
    private KosanAdamV081LiveCamera baseCamera;
    private GameManager gameManager;
    /// <summary>
    /// offset is this component's current FOV contribution and lastOutput the FOV it last wrote;
    /// together they let it recover the base FOV next frame.
    /// </summary>
    private Camera sceneCamera; private float pulseEnd; private float offset, lastOutput;

    [Header("Istiklal 3D - fourth-jump face insert V4 (scene opt-in)")]
    public bool istiklal3DJumpFaceV4 = false;
    [Header("Istiklal 3D - adaptive V5 framing (scene opt-in)")]
    public bool istiklal3DAdaptiveFaceV5 = false;
    [Range(135f, 160f)]
    public float istiklal3DFaceAngle = 150f;
    [Range(3.4f, 5.5f)]
    public float istiklal3DFaceDistance = 4.2f;
    [Range(0f, 10f)]
    public float istiklal3DFaceZoom = 5f;
    private Transform faceHead;
    private Renderer[] faceRenderers;
    /// <summary>
    /// Face close-up weight, moved at a limited rate toward its target each frame.
    /// </summary>
    private float faceBlend;
    /// <summary>
    /// Overlaps beyond 48 colliders are not seen by the tram probe.
    /// </summary>
    private readonly Collider[] faceProbe = new Collider[48];
    private const string FaceScene = "Assets/KosanAdam/Tracks/istiklal3d/Scenes/Game_istiklal3d.unity";

    [Header("Istiklal 3D - V7 slide camera (V6 serialized fields retained)")]
    public bool istiklal3DFrontSlideV6 = false;
    [Range(1f, 5f)]
    public int istiklal3DSlideEvery = 1;
    [Range(0.35f, 0.75f)]
    public float istiklal3DSlideShotSeconds = 0.52f;
    /// <summary>
    /// v6Pending marks a slide whose front-or-rear choice is not yet made; v7FrontCancelled forces
    /// the rear variant for the rest of that slide.
    /// </summary>
    private bool v6WasSlide, v6Pending, v7FrontCancelled;
    private int v6SlideCount;
    /// <summary>
    /// Start time of the front slide shot; minus ten means no front shot is playing.
    /// </summary>
    private float v6Start = -10f;
    private float v6Side = 1f;
    private float ka10SlideZoom;
    private bool ka10SlideSlow, ka10BridgeAction;
    /// <summary>
    /// Shared by V6Clear and G2OverheadNear; a full buffer is read as overflow.
    /// </summary>
    private readonly Collider[] v6Hits = new Collider[256];
    /// <summary>
    /// v6StartX is the runner's x at slide start, used to detect a lane change.
    /// </summary>
    private float v6SlideBegan, v6StartX;

    /// <summary>
    /// Returns false as soon as the box touches an obstacle, overhead gate or tram collider, across
    /// all layers and including triggers. Colliders from other scenes and the runner's own children
    /// are skipped. A full buffer of 256 also returns false, so an overcrowded area counts as
    /// blocked.
    /// </summary>
    private bool V6Clear(Vector3 pos, Vector3 half)
    {
        int c = Physics.OverlapBoxNonAlloc(pos, half, v6Hits, Quaternion.identity, -1, QueryTriggerInteraction.Collide);
        if (c >= v6Hits.Length) return false;
        for (int i = 0; i < c; i++)
        {
            Collider h = v6Hits[i];
            if (h == null || h.gameObject.scene != gameObject.scene || h.transform.IsChildOf(runner.transform)) continue;
            if (h.CompareTag("Obstacle") || h.GetComponentInParent<Obstacle>() != null || h.GetComponentInParent<KosanAdamV0932OverheadGate>() != null || h.GetComponentInParent<KosanAdamV0942jTramHit>() != null) return false;
        }
        return true;
    }
    /// <summary>
    /// Sizes a lane box to cover where obstacles could be during the rest of the shot. Example:
    /// speed 10, multiplier 1, duration 1.04, no slow-down gives 10 × (1.04 + 0.9) + 3 = 22.4. The
    /// box then spans from 1 m behind to 22.4 m ahead, 2.3 m wide, from 1.3 m below to 4.3 m above
    /// the runner.
    /// </summary>
    private bool V7RouteClear(Vector3 p, float duration)
    {
        // Conservative authored obstacle bound: trunk 10.0 units/s.
        float speed = 10f;
        if (gameManager != null && gameManager.obstacle != null)
        {
            Obstacle o = gameManager.obstacle.GetComponent<Obstacle>();
            if (o != null) speed = Mathf.Max(speed, Mathf.Abs(o.speed));
        }
        // The world-speed multiplier only ever raises the estimate, never lowers it.
        speed *= Mathf.Max(1f, GameManager.WorldSpeedMultiplier);
        // Slow time shortens the covered span: with the same numbers it becomes 19.28.
        float aheadMax = Mathf.Max(10f, speed * (duration * (ka10SlideSlow ? 0.7f : 1f) + .9f) + 3f);
        return V6Clear(new Vector3(p.x, p.y + 1.5f, p.z + (aheadMax - 1f) * .5f), new Vector3(1.15f, 2.8f, (aheadMax + 1f) * .5f));
    }
    /// <summary>
    /// Scans from 2 m behind to 11 m ahead of the runner. It returns true when a gate's root lies
    /// within −1.5 to 11 m in z and 1.2 m in x. A full buffer returns false.
    /// </summary>
    private bool G2OverheadNear(Vector3 playerPos)
    {
        int c = Physics.OverlapBoxNonAlloc(playerPos + Vector3.forward * 4.5f + Vector3.up * 1.4f,
            new Vector3(1.25f, 2.4f, 6.5f), v6Hits, Quaternion.identity, -1, QueryTriggerInteraction.Collide);
        if (c >= v6Hits.Length) return false;
        for (int i = 0; i < c; i++)
        {
            Collider h = v6Hits[i];
            if (h == null || h.gameObject.scene != gameObject.scene || h.transform.IsChildOf(runner.transform)) continue;
            KosanAdamV0932OverheadGate g = h.GetComponentInParent<KosanAdamV0932OverheadGate>();
            if (g == null) continue;
            float z = g.transform.position.z - playerPos.z;
            if (z >= -1.5f && z <= 11f && Mathf.Abs(g.transform.position.x - playerPos.x) < 1.2f) return true;
        }
        return false;
    }
    /// <summary>
    /// Rear variant, added on top of the current pose. u ramps in over the first 0.12 s of the
    /// slide, holds, then fades between 0.7 and 1.15 s. The camera drops and tilts upward, and
    /// ka10SlideZoom narrows the FOV in LateUpdate. Under an overhead gate the dip is deeper and
    /// also pulls back.
    /// </summary>
    private void V7RearSlide(float age)
    {
        float u = Ease(Mathf.Clamp01(age / 0.12f)) * (1f - Ease(Mathf.InverseLerp(.7f, 1.15f, age)));
        if (ka10BridgeAction)
        {
            ka10SlideZoom = 2.5f * u;
            transform.position += Vector3.down * (0.34f * u) + Vector3.back * (0.30f * u);
            transform.rotation *= Quaternion.Euler(-3.8f * u, 0f, 0f);
            return;
        }
        ka10SlideZoom = 2.4f * u;
        transform.position += Vector3.down * (0.28f * u);
        transform.rotation *= Quaternion.Euler(-2f * u, 0f, 0f);
    }
    /// <summary>
    /// Slide-shot state machine, only in the named scene with an enabled base camera. Each slide's
    /// rising edge makes one front-or-rear decision. A front shot lasts 1.04 s and rechecks the
    /// route and the camera spot every frame. Any failure switches the rest of that slide to the
    /// rear variant.
    /// </summary>
    private void V6SlideInsert(bool running, bool grounded, bool oldOrbit)
    {
        if (gameObject.scene.path != FaceScene || runner == null || baseCamera == null || !baseCamera.enabled) return;
        bool slide = runner.IsSliding;
        float now = GameManager.Rc4Clock;
        if (!running)
        {
            // Leaving the running state clears all slide state, including the slide counter.
            v6WasSlide = false; v6Pending = false; v6Start = -10f; v6SlideCount = 0; v7FrontCancelled = false; ka10BridgeAction = false; return;
        }
        if (slide && !v6WasSlide)
        {
            v6SlideCount++;
            // Near an overhead gate it asks cinematicTime for a slow-down and keeps the returned
            // flag.
            v6Pending = true; ka10SlideSlow = false; ka10BridgeAction = G2OverheadNear(runner.transform.position);
            if (ka10BridgeAction && cinematicTime != null) ka10SlideSlow = cinematicTime.BeginSlideG1(1.12f, 0.36f);
            v7FrontCancelled = false; v6SlideBegan = now; v6Start = -10f; v6StartX = runner.transform.position.x;
            // Swings away from the lane edge: start x 0.8 gives −1 and −0.8 gives +1; near centre,
            // even slide counts give −1 and odd ones +1.
            v6Side = v6StartX > .3f ? -1f : v6StartX < -.3f ? 1f : v6SlideCount % 2 == 0 ? -1f : 1f;
        }
        v6WasSlide = slide;
        if (!slide)
        {
            // Not sliding releases any slide slow-down held by cinematicTime.
            v6Pending = false; v6Start = -10f; ka10BridgeAction = false;
            if (cinematicTime != null) cinematicTime.EndSlideG1();
            return;
        }
        Vector3 p = runner.transform.position;
        float age = now - v6SlideBegan;
        KosanAdamV08EnergySystem energySystem = gameManager != null ? gameManager.GetComponent<KosanAdamV08EnergySystem>() : null;
        // A running jump orbit, the tram guard, a boost or drifting more than 0.35 m sideways
        // sends the slide to the rear variant for good.
        if (oldOrbit || baseCamera.Istiklal3DTramGuardActive || (energySystem != null && energySystem.IsBoosting) || Mathf.Abs(p.x - v6StartX) > .35f)
        { if (v6Pending) Debug.Log("[KA10 Slide V7R] REAR / orbit, turbo, tram or lane change", this); v6Pending = false; v7FrontCancelled = true; v6Start = -10f; return; }
        float duration = 1.04f;
        if (v6Pending)
        {
            // Requests the slow-down only when the edge step did not already obtain it.
            v6Pending = false; ka10SlideSlow = ka10SlideSlow || (cinematicTime != null && cinematicTime.BeginSlideG1(1.12f, 0.36f));
            if (istiklal3DFrontSlideV6 && V7RouteClear(p, duration)) { v6Start = now; CacheFaceTarget(); Debug.Log("[KA10 G1 Slide] FRONT / safe lane", this); }
            else { v7FrontCancelled = true; Debug.Log("[KA10 Slide V7R] REAR / obstacle ahead", this); }
        }
        // With v6Start at −10, t is far above 1, so the rear branch runs.
        float t = (now - v6Start) / duration;
        if (v7FrontCancelled || t < 0f || t >= 1f) { v6Start = -10f; V7RearSlide(age); return; }
        // Rechecks the lane with only the remaining shot time, so the box shrinks as the shot
        // ends.
        if (!V7RouteClear(p, Mathf.Max(0f, duration * (1f - t)))) { v7FrontCancelled = true; v6Start = -10f; Debug.Log("[KA10 Slide V7R] ABORT / route", this); return; }
        float shot = HeldShot(t); ka10SlideZoom = 2.5f * shot;
        Vector3 start = transform.position; Quaternion startRot = transform.rotation; Bounds body;
        Vector3 bodyAim = TryFaceBodyBounds(p, out body) ? body.center + Vector3.up * body.size.y * .12f : p + Vector3.up * .52f;
        // Distance is floored at 3.5 m, and the swing peaks at 142 degrees. At full shot, sin and
        // cos give about 3.6 m sideways (then clamped) and 4.6 m in front of the runner.
        float dist = Mathf.Max(3.5f, new Vector2(start.x - p.x, start.z - p.z).magnitude), yaw = shot * 142f * Mathf.Deg2Rad;
        float radius = Mathf.Lerp(dist, 5.8f, shot);
        float x = Mathf.Clamp(p.x + v6Side * Mathf.Sin(yaw) * radius, -SafeCameraX, SafeCameraX);
        float z = p.z - Mathf.Cos(yaw) * radius;
        // sin² peaks when the camera is beside the runner, lifting it most there.
        float center = Mathf.Sin(yaw); center *= center;
        Vector3 desired = new Vector3(x, Mathf.Lerp(start.y, bodyAim.y + .8f, shot) + center * 1.4f * shot, z);
        Vector3 behind = new Vector3(p.x, start.y, p.z - dist);
        // At shot 0 the target collapses exactly to the starting pose, so the shot begins without
        // a jump.
        desired += (start - behind) * (1f - shot);
        // A small box at the target must be free of obstacles; otherwise the front shot ends for
        // this slide.
        if (!V6Clear(desired, new Vector3(.65f, .65f, 1.05f))) { v7FrontCancelled = true; v6Start = -10f; Debug.Log("[KA10 Slide V7R] ABORT / camera clearance", this); return; }
        Vector3 look = bodyAim - desired;
        // A near-zero look vector leaves the pose unchanged this frame.
        if (look.sqrMagnitude < .01f) return;
        transform.position = desired;
        transform.rotation = Quaternion.Slerp(startRot, Quaternion.LookRotation(look, Vector3.up), Mathf.Clamp01(shot * 1.5f));
    }

    /// <summary>
    /// Prefers a humanoid Animator's head bone. If none is found, it searches active child names
    /// for "head", suffixes ":head" or "_head", or one fixed rig name. The first hit across active
    /// animators wins.
    /// </summary>
    private void CacheFaceTarget()
    {
        faceHead = null;
        faceRenderers = runner.GetComponentsInChildren<Renderer>(false);
        Animator[] anims = runner.GetComponentsInChildren<Animator>(false);
        for (int i = 0; i < anims.Length; i++)
        {
            Animator a = anims[i];
            if (!a.isActiveAndEnabled) continue;
            if (a.avatar != null && a.avatar.isValid && a.isHuman)
            {
                faceHead = a.GetBoneTransform(HumanBodyBones.Head);
                if (faceHead != null) break;
            }
            Transform[] all = a.GetComponentsInChildren<Transform>(false);
            for (int j = 0; j < all.Length; j++)
            {
                string n = all[j].name.ToLowerInvariant();
                if (n == "head" || n.EndsWith(":head") || n.EndsWith("_head") || n == "mixamorighead")
                { faceHead = all[j]; break; }
            }
            if (faceHead != null) break;
        }
    }

    /// <summary>
    /// Uses the head if it is active and within 3 m. Otherwise it takes the union of nearby mesh
    /// bounds and aims 82% of their height up. Failing both, it aims 1.35 m above the runner.
    /// </summary>
    private Vector3 FaceAim(Vector3 playerPos)
    {
        if (faceHead != null && faceHead.gameObject.activeInHierarchy && Vector3.Distance(faceHead.position, playerPos) < 3f)
            return faceHead.position - Vector3.up * 0.10f;

        Bounds b = new Bounds();
        bool any = false;
        if (faceRenderers != null)
        {
            for (int i = 0; i < faceRenderers.Length; i++)
            {
                Renderer r = faceRenderers[i];
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                SkinnedMeshRenderer skinned = r as SkinnedMeshRenderer;
                MeshRenderer mesh = r as MeshRenderer;
                if (skinned == null && mesh == null) continue;
                Bounds rb = r.bounds;
                // Skips renderers whose bounds diagonal exceeds 4 m or whose centre lies more than
                // 3 m away.
                if (rb.size.sqrMagnitude > 16f || Vector3.Distance(rb.center, playerPos) > 3f) continue;
                if (!any) { b = rb; any = true; }
                else b.Encapsulate(rb);
            }
        }
        if (any && b.size.y > 0.15f && b.size.y < 3f)
            return new Vector3(b.center.x, b.min.y + b.size.y * 0.82f, b.center.z);

        return playerPos + Vector3.up * 1.35f; // conservative fallback for imported skin rigs
    }

    /// <summary>
    /// Combines only mesh renderers with an ancestor named "KA_Character_…" below the runner. It
    /// rejects flat (under 0.015 m), oversized (diagonal over 5 m) or distant (over 4 m) pieces.
    /// The union counts only if it is 0.2–3.5 m tall.
    /// </summary>
    private bool TryFaceBodyBounds(Vector3 playerPos, out Bounds bounds)
    {
        bounds = new Bounds();
        bool any = false;
        if (faceRenderers == null || runner == null) return false;
        for (int i = 0; i < faceRenderers.Length; i++)
        {
            Renderer r = faceRenderers[i];
            if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
            SkinnedMeshRenderer skinned = r as SkinnedMeshRenderer;
            MeshRenderer mesh = r as MeshRenderer;
            if (skinned == null && mesh == null) continue;
            Transform t = r.transform;
            bool underCharacter = false;
            for (; t != null && t != runner.transform; t = t.parent)
                if (t.name.StartsWith("KA_Character_", System.StringComparison.Ordinal)) { underCharacter = true; break; }
            if (!underCharacter) continue;
            Bounds rb = r.bounds;
            if (rb.size.y < .015f || rb.size.sqrMagnitude > 25f || Vector3.Distance(rb.center, playerPos) > 4f) continue;
            if (!any) { bounds = rb; any = true; } else bounds.Encapsulate(rb);
        }
        return any && bounds.size.y > .2f && bounds.size.y < 3.5f && bounds.size.sqrMagnitude < 30f;
    }

    /// <summary>
    /// Aims 10% of body height above the bounds centre. It nudges 12% toward the head when the head
    /// sits inside bounds grown by 0.1 m per side.
    /// </summary>
    private Vector3 BodyFaceAim(Bounds bounds)
    {
        Vector3 fallback = bounds.center + Vector3.up * (bounds.size.y * 0.10f);
        if (faceHead != null && faceHead.gameObject.activeInHierarchy)
        {
            Bounds expanded = bounds;
            expanded.Expand(0.2f);
            if (expanded.Contains(faceHead.position))
                return Vector3.Lerp(fallback, faceHead.position, 0.12f);
        }
        return fallback;
    }

    /// <summary>
    /// Finds the FOV that fits all eight bounds corners, using the pose already set this frame; it
    /// must run after the pose is written. Dividing by 0.78 adds about 28% margin. Example: a
    /// corner at y 0.9, z 4 gives tan 0.288 and about 32 degrees. Any corner at or behind the near
    /// plane yields 85.
    /// </summary>
    private float FitBodyFov(Bounds bounds)
    {
        Quaternion invRot = Quaternion.Inverse(transform.rotation);
        float aspect = Mathf.Max(0.35f, sceneCamera.aspect), tan = 0f;
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = bounds.center + Vector3.Scale(bounds.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            Vector3 v = invRot * (corner - transform.position);
            if (v.z <= Mathf.Max(.08f, sceneCamera.nearClipPlane)) return 85f;
            tan = Mathf.Max(tan, Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.x) / aspect) / (v.z * 0.78f));
        }
        return Mathf.Clamp(2f * Mathf.Atan(tan) * Mathf.Rad2Deg, 0f, 85f);
    }

    /// <summary>
    /// Counts as near when the base camera's tram guard is active or a tram collider overlaps a 3 ×
    /// 5.6 × 7 m box at the candidate spot.
    /// </summary>
    private bool FaceNearTram(Vector3 cameraPos)
    {
        if (baseCamera.Istiklal3DTramGuardActive) return true;
        int count = Physics.OverlapBoxNonAlloc(cameraPos, new Vector3(1.5f, 2.8f, 3.5f), faceProbe, Quaternion.identity, -1, QueryTriggerInteraction.Collide);
        for (int i = 0; i < count; i++)
        {
            Collider c = faceProbe[i];
            if (c != null && c.gameObject.scene == gameObject.scene && c.GetComponentInParent<KosanAdamV0942jTramHit>() != null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Smoothstep: 0.25 maps to 0.156 and 0.5 to 0.5.
    /// </summary>
    private static float Ease(float x)
    {
        x = Mathf.Clamp01(x);
        return x * x * (3f - 2f * x);
    }

    /// <summary>
    /// Shot envelope: eases 0 to 1 over the first 32%, holds until 60%, then eases back to 0.
    /// Example: 0.8 gives 1 − Ease(0.5) = 0.5. Outside (0, 1) it is 0.
    /// </summary>
    private static float HeldShot(float normalized)
    {
        if (normalized <= 0f || normalized >= 1f) return 0f;
        if (normalized < 0.32f) return Ease(normalized / 0.32f);
        if (normalized < 0.60f) return 1f;
        return 1f - Ease((normalized - 0.60f) / 0.40f);
    }

    /// <summary>
    /// Without a base camera component, neither shot ever runs; only the zoom offsets do.
    /// </summary>
    private void Awake()
    {
        sceneCamera = GetComponent<Camera>();
        baseCamera = GetComponent<KosanAdamV081LiveCamera>();
        gameManager = baseCamera != null ? baseCamera.gameManager : null;
        if (cinematicTime == null) cinematicTime = GetComponent<KosanAdamV094CinematicTime>();
    }

    /// <summary>
    /// Each call restarts the window from now rather than extending it.
    /// </summary>
    public void NotifyLargeCoin()
    {
        // V0931: elapsed-second pulse, centralized 0.20-0.22s readability cue.
        pulseEnd = GameManager.Rc4Clock + Mathf.Min(pulseSeconds, BigCoinPulseCap);
    }

    private void LateUpdate()
    {
        // While paused, both the pose and the FOV are left untouched.
        if (GameManager.Rc4Paused) return; if (sceneCamera == null) return;

        if (gameManager == null && baseCamera != null)
            gameManager = baseCamera.gameManager;

        // Without a game manager the game counts as running.
        bool running = gameManager == null || gameManager.IsRunning;
        bool ground = runner == null || runner.IsGrounded;
        // Takeoff edge: grounded last frame, airborne now and not sliding.
        if (runner != null && wasGrounded && !ground && !runner.IsSliding && running)
        {
            jumpCount++;
            if (enableOccasionalJumpOrbit && everyNthJump > 0 && jumpCount % everyNthJump == 0)
            {
                orbitStarted = GameManager.Rc4Clock; faceBlend = 0f; if (istiklal3DJumpFaceV4 && gameObject.scene.path == FaceScene) CacheFaceTarget();
                // Orbits toward the open side. Centred, (jumpCount / N) % 2 alternates: jump 4
                // with N = 4 gives +1, jump 8 gives −1.
                if (runner.transform.position.x < -0.65f) side = 1f;
                else if (runner.transform.position.x > 0.65f) side = -1f;
                else side = ((jumpCount / Mathf.Max(1, everyNthJump)) % 2 == 0) ? -1f : 1f;
                if (cinematicTime == null) cinematicTime = GetComponent<KosanAdamV094CinematicTime>();
                if (cinematicTime != null) cinematicTime.Begin();
                Debug.Log("[V0942Q] WIDE CINEMATIC START angle=118 fovBonus=" + cinematicFovBonus.ToString("F1") + " extraDistance=" + cinematicExtraDistance.ToString("F1"), this);
            }
        }
        wasGrounded = ground;

        if (!running)
        {
            orbitStarted = -10f;
            faceBlend = 0f;
        }

        // Duration comes from projectConfig first, then cinematicTime's config, both floored at
        // 0.5 s; otherwise jumpOrbitSeconds floored at 1.8 s.
        float jumpDuration = projectConfig != null ? Mathf.Max(0.5f, projectConfig.jumpRealSeconds) : cinematicTime != null && cinematicTime.config != null ? Mathf.Max(0.5f, cinematicTime.config.jumpRealSeconds) : Mathf.Max(1.8f, jumpOrbitSeconds);
        float jumpAge = GameManager.Rc4Clock - orbitStarted;
        float shot = 0f;
        float cap = 0f;
        float body = 0f, bodyFov = 0f, faceMix = 0f, faceZoom = istiklal3DFaceZoom;
        if (runner != null && baseCamera != null && baseCamera.enabled && running && jumpAge >= 0f && jumpAge < jumpDuration)
        {
            shot = HeldShot(Mathf.Clamp01(jumpAge / jumpDuration));
            float cinematicShot = Ease(shot);
            Vector3 oldPos = transform.position;
            Quaternion oldRot = transform.rotation;
            Vector3 playerPos = runner.transform.position;
            Vector3 baseAim = playerPos + Vector3.up * 1.25f;
            Bounds faceBounds = default;
            bool hasBodyFrame = istiklal3DJumpFaceV4 && istiklal3DAdaptiveFaceV5 && gameObject.scene.path == FaceScene
                && TryFaceBodyBounds(playerPos, out faceBounds);
            Vector3 bodyAim = hasBodyFrame ? BodyFaceAim(faceBounds) : baseAim;
            if (hasBodyFrame)
            {
                baseAim = Vector3.Lerp(baseAim, bodyAim, Ease(Mathf.InverseLerp(0.20f, 0.75f, shot)));
                // No zoom at reference height; up to 2 degrees of zoom for taller bodies.
                faceZoom = Mathf.Min(istiklal3DFaceZoom, Mathf.Lerp(0f, 2f, Mathf.InverseLerp(1.30f, 1.90f, faceBounds.size.y)));
            }
            // Current horizontal distance to the runner, clamped to 4–7.8 m.
            float baseDistance = Mathf.Clamp(new Vector2(oldPos.x - playerPos.x, oldPos.z - playerPos.z).magnitude, 4f, 7.8f);
            // With defaults the orbit widens to 8.5 + 1.4 = 9.9 m at full shot.
            float distance = Mathf.Lerp(baseDistance, Mathf.Clamp(cinematicMaxDistance, 7f, 8.5f) + Mathf.Clamp(cinematicExtraDistance, 0f, 3f), cinematicShot);
            float yaw = HeroYawDegrees * shot * Mathf.Deg2Rad;
            float targetX = Mathf.Clamp(playerPos.x + side * Mathf.Sin(yaw) * distance, -SafeCameraX, SafeCameraX);
            float targetZ = playerPos.z - Mathf.Cos(yaw) * distance;
            float jumpCenterEase = Mathf.Sin(yaw);
            jumpCenterEase *= jumpCenterEase;
            // sin⁴ lift is zero behind the runner and largest beside it. At 118 degrees it is
            // about 2.7 × 0.61 ≈ 1.64 m at full shot.
            float jumpCenterLift = 2.7f * jumpCenterEase * jumpCenterEase * shot;
            float targetY = Mathf.Lerp(oldPos.y, playerPos.y + 3.05f + jumpCenterLift + Mathf.Clamp(cinematicExtraHeight,0f,1.5f), cinematicShot);
            Vector3 desired = new Vector3(targetX, targetY, targetZ);
            Vector3 behind = new Vector3(playerPos.x, oldPos.y, playerPos.z - baseDistance);
            // At shot 0 the target equals the current pose, so the orbit starts seamlessly.
            desired += (oldPos - behind) * (1f - shot);
            if (istiklal3DJumpFaceV4 && gameObject.scene.path == FaceScene)
            {
                Vector3 targetAim = hasBodyFrame ? bodyAim : FaceAim(playerPos);
                float faceYaw = Mathf.Clamp(istiklal3DFaceAngle, 135f, 160f) * Mathf.Deg2Rad;
                float faceDistance = Mathf.Clamp(istiklal3DFaceDistance, 3.4f, 5.5f);
                if (hasBodyFrame)
                {
                    float h = faceBounds.size.y;
                    // Height weight is 1 at 1.5 m and 0 at or beyond 1.02 or 1.98 m. Example: 1.74
                    // m gives 0.5 and a distance of about 4.24 m.
                    float hAdaptive = Mathf.Clamp01(1f - Mathf.Abs(h - 1.50f)/.48f);
                    faceDistance = Mathf.Lerp(3.75f, 4.72f, hAdaptive);
                    faceDistance = Mathf.Clamp(faceDistance,3.6f,5.05f);
                }
                Vector3 face = new Vector3(Mathf.Clamp(playerPos.x + side * Mathf.Sin(faceYaw) * faceDistance, -SafeCameraX, SafeCameraX), targetAim.y + 0.18f, playerPos.z - Mathf.Cos(faceYaw) * faceDistance);
                // Face close-up applies only while the shot is above 0.67, around its held part.
                float faceIn = Ease(Mathf.InverseLerp(0.67f, 1f, shot));
                // Drops to zero after landing, while sliding, or near a tram.
                float touchdown01 = !ground && !runner.IsSliding && faceIn > 0f && !FaceNearTram(face) ? faceIn : 0f;
                // Full 0-to-1 change takes 0.13 s.
                faceBlend = Mathf.MoveTowards(faceBlend, touchdown01, GameManager.Rc4Delta / 0.13f);
                faceMix = Mathf.Min(faceBlend, faceIn);
                desired = Vector3.Lerp(desired, face, faceMix);
                baseAim = Vector3.Lerp(baseAim, targetAim, faceMix);
            }
            Quaternion desiredRot = Quaternion.LookRotation((baseAim - desired).normalized, Vector3.up);
            transform.position = desired;
            // Rotation reaches the target fully once the shot passes 0.625.
            transform.rotation = Quaternion.Slerp(oldRot, desiredRot, Mathf.Clamp01(shot * 1.6f));
            if (hasBodyFrame)
            {
                body = Ease(Mathf.InverseLerp(0.22f, 0.72f, shot));
                bodyFov = FitBodyFov(faceBounds);
            }
            float actualDistance = Vector3.Distance(desired, baseAim);
            // Extra widening when the aim is closer than 7 m. Example: 5 m gives 6.6 degrees times
            // shot, capped at 12.
            cap = shot * Mathf.Clamp((7f - actualDistance) * 3.3f, 0f, 12f);
        }

        // V7 scripted slide insert. Camera/focus only; ambient, Rc4Clock-based.
        ka10SlideZoom = 0f;
        // The last argument tells the slide shot that a jump orbit is playing, which forces its
        // rear variant.
        V6SlideInsert(running, ground, jumpAge >= 0f && jumpAge < jumpDuration);

        // Recover the base FOV by removing this component's own last offset.
        float baseFov = sceneCamera.fieldOfView;
        // If the FOV still equals last frame's output, this component's offset is removed.
        // Otherwise another script changed the FOV, and that value becomes the new base.
        float currentBase = Mathf.Abs(baseFov - lastOutput) < 0.03f ? baseFov - offset : baseFov;
        // Negative terms narrow the FOV. faceMix blends the cinematic widening toward the face
        // zoom.
        float desiredOffset =
            (runner != null && runner.IsSliding ? -slideZoomDegrees - ka10SlideZoom : 0f)
            + (GameManager.Rc4Clock < pulseEnd ? -Mathf.Min(bigCoinZoomDegrees, BigCoinZoomCap) : 0f)
            + Mathf.Lerp(cap + Ease(shot) * Mathf.Clamp(cinematicFovBonus,0f,18f), -Mathf.Clamp(faceZoom,0f,10f), faceMix);
        // Frame-rate independent smoothing: smoothing 10 at 60 fps gives about 0.154 per frame.
        float blend = 1f - Mathf.Exp(-Mathf.Max(1f, smoothing) * GameManager.Rc4Delta);
        offset = Mathf.Lerp(offset, desiredOffset, blend);
        // During the body frame, the FOV is kept at least wide enough to fit the body, blended in
        // by body.
        if (body > 0f) offset = Mathf.Max(offset, (bodyFov - currentBase) * body);
        lastOutput = Mathf.Clamp(currentBase + offset, 28f, 85f);
        // Stored offset is recomputed from the clamped output, so the next frame's base recovery
        // subtracts exactly what was applied.
        offset = lastOutput - currentBase;
        sceneCamera.fieldOfView = lastOutput;
    }

    private void OnDisable()
    {
        // Removes the offset only if no other script has changed the FOV since this component last
        // wrote it.
        if (sceneCamera != null && Mathf.Abs(sceneCamera.fieldOfView - lastOutput) < 0.03f)
            sceneCamera.fieldOfView -= offset;
        offset = 0f;
    }
}
