/*
 * Chooses a quality tier from 1 to 3 and enforces it by installing a runtime copy of a registered
 * URP asset, along with render scale, LOD bias, frame-rate target and scaled transition heights on
 * matching building LOD groups. Initialize captures the prior settings and registered assets,
 * restores history stored for this hardware signature, and applies the starting tier. Tick runs
 * each frame and measures frames in 6 s windows during normal play; in Auto mode it only queues
 * requests in pendingTier. Queued tiers are applied on a later Tick that is not running, is safe
 * and is focused. Release undoes all changes; Reset calls it when a subsystem registers.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using TelbeLio.Performance;

// RC2: Adaptive Performance remains a Unity measurement service, while this
// controller owns profile selection, ceilings, authoritative QualitySettings,
// LOD compensation, and UI scale. Runtime URP copies keep serialized assets clean.
public static class RA910Quality
{
    /// <summary>
    /// These strings must match QualitySettings level names exactly. Tiers 1 and 2 use the first
    /// two, and tier 3 picks the desktop or portable name.
    /// </summary>
    public const string LowProfile = "RA2 Performance";
    public const string MidProfile = "RA2 Balanced";
    public const string PortableHighProfile = "RA2 Portable High";
    public const string DesktopHighProfile = "PC";
    /// <summary>
    /// Indexed by tier. Apply only receives tiers 1–3, so slot 0 stays empty, and Release frees
    /// slots 1–3.
    /// </summary>
    static readonly UniversalRenderPipelineAsset[] copies = new UniversalRenderPipelineAsset[4];

    /// <summary>
    /// The copy Apply last installed. Release restores the previous pipeline only while this copy
    /// is still active.
    /// </summary>
    static UniversalRenderPipelineAsset runtime;
    /// <summary>
    /// While true, FindProfile answers from the snapshot taken in Initialize instead of reading
    /// QualitySettings.
    /// </summary>
    static bool sourcesCaptured;
    static RenderPipelineAsset previous;
    static bool initialized;
    static bool wasRunning;
    static bool recoveryTried;
    static bool wasEligible;
    /// <summary>
    /// Set whenever verifiedTier or safetyCap changes, so SaveHistory writes only when something is
    /// new.
    /// </summary>
    static bool historyDirty;
    static int mode;
    static int tier;
    /// <summary>
    /// Requested tier. It equals tier when nothing is queued, and any other value is applied at the
    /// next safe boundary.
    /// </summary>
    static int pendingTier;
    /// <summary>
    /// Count of consecutive overloaded windows, capped at DownWindows. A window that is not
    /// overloaded resets it to 0.
    /// </summary>
    static int slowWindows;
    static int autoCeiling;
    /// <summary>
    /// Last tier that held 30 s of healthy windows. 0 means none; it is persisted per hardware
    /// signature.
    /// </summary>
    static int verifiedTier;
    /// <summary>
    /// Highest tier allowed after a measured overload. 0 means no cap.
    /// </summary>
    static int safetyCap;
    static float grace;
    static float seconds;
    static float slowSeconds;
    /// <summary>
    /// Healthy time accumulated in whole windows, capped at PromoteSeconds, and reset by any window
    /// that is not healthy.
    /// </summary>
    static float stableRunSeconds;
    static float validSeconds;
    static int frames;
    /// <summary>
    /// Values captured by Initialize before the first Apply, and written back by Release.
    /// </summary>
    static int oldFps;
    static int oldVsync;
    static float oldLod;
    static float lastFps;
    static float lastSlowFraction;
    static string platform;
    static string hardwareSignature;
    static string decisionReason;
    static string samplingState;
    /// <summary>
    /// Parallel to registeredSources. Index i holds the asset for registeredNames[i].
    /// </summary>
    static readonly string[] registeredNames = { LowProfile, MidProfile, PortableHighProfile, DesktopHighProfile };
    static readonly UniversalRenderPipelineAsset[] registeredSources =
        new UniversalRenderPipelineAsset[registeredNames.Length];
    /// <summary>
    /// -1 means no scene has been scanned, or no tier's heights have been applied yet.
    /// </summary>
    static int rc5LodScene=-1,rc5LodTier=-1;
    static readonly HashSet<LODGroup> rc6Verified=new HashSet<LODGroup>();
    public static bool Rc6BaselineLod => false;
    static int rc6VerifiedLods;
    public static int Rc6VerifiedLods => rc6VerifiedLods;
    /// <summary>
    /// Sums triangles over all renderers of one LOD, counting index count / 3 per submesh; 3600
    /// indices give 1200 triangles. Returns -1 if the LOD is empty or any renderer lacks a
    /// MeshRenderer, a mesh or triangle topology.
    /// </summary>
    static long Rc6Triangles(LOD lod)
    {
        if(lod.renderers==null||lod.renderers.Length==0)return -1;
        long total=0;
        foreach(Renderer renderer in lod.renderers)
        {
            if(!(renderer is MeshRenderer))return -1;
            MeshFilter f=renderer.GetComponent<MeshFilter>();
            Mesh m=f!=null?f.sharedMesh:null;
            if(m==null)return -1;
            for(int s=0;s<m.subMeshCount;s++)
            {
                if(m.GetTopology(s)!=MeshTopology.Triangles)return -1;
                total+=m.GetIndexCount(s)/3;
            }
        }
        return total;
    }
    /// <summary>
    /// Holds each matched group's original LOD array, so every tier is computed from the baseline
    /// and Release can restore it.
    /// </summary>
    static readonly Dictionary<LODGroup,LOD[]> rc5BuildingLods=new Dictionary<LODGroup,LOD[]>();
    public static int Rc5BuildingLodCount=>rc5BuildingLods.Count;
    /// <summary>
    /// Scans the active scene once per scene handle, then rewrites the matched groups' transition
    /// heights whenever the tier differs from the last one applied.
    /// </summary>
    public static void Rc5RefreshBuildingLod()
    {
        // Tier 0 means no profile is active, so there is nothing to scale against.
        if(!initialized||tier<1)return;
        var scene=SceneManager.GetActiveScene();
        if(!scene.IsValid()||!scene.isLoaded||scene.name!="Game_istiklal3d")return;
        // A new scene handle discards groups from the previous scene and forces a re-apply for the
        // current tier.
        if(rc5LodScene!=scene.handle)
        {
            rc5BuildingLods.Clear();rc6Verified.Clear();rc6VerifiedLods=0;rc5LodScene=scene.handle;rc5LodTier=-1;
            foreach(GameObject root in scene.GetRootGameObjects())
            foreach(LODGroup group in root.GetComponentsInChildren<LODGroup>(true))
            {
                // Only groups that have both generated child objects are candidates.
                if(group==null||group.transform.Find("RA_Bina01_LOD1_Generated")==null||group.transform.Find("RA_Bina01_LOD2_Generated")==null)continue;
                LOD[] lods=group.GetLODs();
                // Exactly three LODs with strictly decreasing heights are required, so the scaling
                // below keeps a valid order.
                if(lods.Length!=3||lods[0].screenRelativeTransitionHeight<=lods[1].screenRelativeTransitionHeight||lods[1].screenRelativeTransitionHeight<=lods[2].screenRelativeTransitionHeight)continue;
                rc5BuildingLods[group]=lods;
                try
                {long a=Rc6Triangles(lods[0]),b=Rc6Triangles(lods[1]),c=Rc6Triangles(lods[2]);
                 if(a>b&&b>c&&c>0&&b<=a*.75&&c<=b*.80){rc6Verified.Add(group);rc6VerifiedLods++;}}
                catch(Exception ex){Debug.LogWarning("[RC6 LOD] mesh verification skipped: "+group.name+" / "+ex.GetType().Name);}
            }
        }
        // Re-applying the same tier would change nothing, because heights are always computed from
        // the stored originals.
        if(rc5LodTier==tier)return;
        bool heroBaseline=Rc6BaselineLod;
        foreach(var entry in rc5BuildingLods)
        {
            if(entry.Key==null)continue;
            // Cloning the stored originals keeps factors from compounding across tier changes.
            LOD[] lods=(LOD[])entry.Value.Clone();
            bool verifiedInstance=!heroBaseline&&rc6Verified.Contains(entry.Key);
            // Higher transition heights switch to cheaper levels while the object still covers
            // more of the screen. Tier 1 uses 1.28 for verified groups and 1.18 otherwise, tier 2
            // uses 1.15 and 1.10, and tier 3 uses 1.
            float factor=tier==1?(verifiedInstance?1.28f:1.18f):tier==2?(verifiedInstance?1.15f:1.10f):1f;
            if(tier<3)
            {
                lods[0].screenRelativeTransitionHeight=Mathf.Min(.99f,lods[0].screenRelativeTransitionHeight*factor);
                // LOD1 stays at least 0.001 below LOD0 to keep the order strict, and LOD2 is left
                // unchanged. For example, 0.5/0.3 at 1.28 becomes 0.64/0.384.
                lods[1].screenRelativeTransitionHeight=Mathf.Min(lods[0].screenRelativeTransitionHeight-.001f,lods[1].screenRelativeTransitionHeight*factor);
            }
            // At tier 3, the unchanged clone writes the original heights back.
            entry.Key.SetLODs(lods);
        }
        rc5LodTier=tier;
    }


    public static int Mode => mode; // 0 Auto, 1/2/3 manual fixed tiers
    public static int ActiveTier => tier;
    public static int PendingTier => pendingTier;
    public static float LastMeasuredFps => lastFps;
    public static float LastSlowFraction => lastSlowFraction;
    public static bool Initialized => initialized;
    public static int AutoCeiling => autoCeiling;
    public static int VerifiedTier => verifiedTier;
    public static int SafetyCap => safetyCap;
    public static float ValidSeconds => validSeconds;
    public const float WindowSeconds = 6f;
    public const float PromoteSeconds = 30f;
    public const int DownWindows = 4;
    public static float HealthySeconds => stableRunSeconds;
    /// <summary>
    /// For example, 3 overloaded windows report 18 s.
    /// </summary>
    public static float SlowEvidenceSeconds => slowWindows * WindowSeconds;
    public static string DecisionReason => decisionReason ?? "";
    public const string Rc6BaselineKey = "TelbeLio.RC6.BaselineLod";
    public static string SamplingState => samplingState ?? "";
    public static bool HasMeasuredWindow => lastFps > 0f;
    public static string ActiveSourceName => tier <= 0 ? "None" : ProfileName(tier);
    /// <summary>
    /// Keys include the platform name, so each platform keeps its own preferences. The hardware and
    /// cap keys extend TierKey.
    /// </summary>
    public static string ModeKey => "RA910.QualityMode." + platform;
    public static string TierKey => "RA100.RC21.AutoTier." + platform;
    static string HardwareKey => TierKey + ".Hardware";
    static string CapKey => TierKey + ".SafetyCap";
    /// <summary>
    /// Both mobile and WebGL count as portable.
    /// </summary>
    static bool Desktop => !Application.isMobilePlatform && Application.platform != RuntimePlatform.WebGLPlayer;

    /// <summary>
    /// Any value other than 1 or 2, including 0 and 3, gives the high profile for this platform.
    /// </summary>
    public static string ProfileName(int n)
    {
        if (n == 2) return MidProfile;
        if (n == 1) return LowProfile;
        return Desktop ? DesktopHighProfile : PortableHighProfile;
    }

    /// <summary>
    /// After Initialize, lookups use its snapshot; a name outside registeredNames then returns
    /// null.
    /// </summary>
    public static UniversalRenderPipelineAsset FindProfile(string name)
    {
        if (sourcesCaptured)
        {
            for (int i = 0; i < registeredNames.Length; i++)
            {
                if (registeredNames[i] == name) return registeredSources[i];
            }
            return null;
        }
        return ReadRegisteredProfile(name);
    }

    /// <summary>
    /// Returns the first quality level with this exact name. Returns null if no level has it or its
    /// asset is not URP.
    /// </summary>
    static UniversalRenderPipelineAsset ReadRegisteredProfile(string name)
    {
        string[] names = QualitySettings.names;
        for (int i = 0; i < names.Length; i++)
        {
            if (names[i] == name)
                return QualitySettings.GetRenderPipelineAssetAt(i) as UniversalRenderPipelineAsset;
        }
        return null;
    }

    /// <summary>
    /// Runs at subsystem registration and clears static state left from an earlier play session.
    /// Release first restores anything that session still had applied.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset()
    {
        Release();
        rc5BuildingLods.Clear();rc6Verified.Clear();rc6VerifiedLods=0;rc5LodScene=-1;rc5LodTier=-1;
        initialized = false;
        wasRunning = false;
        mode = 0;
        tier = 0;
        pendingTier = 0;
        recoveryTried = false;
        wasEligible = false;
        historyDirty = false;
        verifiedTier = 0;
        safetyCap = 0;
        decisionReason = "";
        samplingState = "";
        hardwareSignature = "";
        ResetEvidence();
    }

    /// <summary>
    /// Runs only once until Release. Old settings are captured before Apply changes them. The
    /// ceiling is computed before stored history is clamped to it, and history is read only if the
    /// stored hardware signature matches exactly.
    /// </summary>
    public static void Initialize()
    {
        if (initialized) return;
        initialized = true;
        platform = Application.platform.ToString();
        oldFps = Application.targetFrameRate;
        oldVsync = QualitySettings.vSyncCount;
        oldLod = QualitySettings.lodBias;
        previous = QualitySettings.renderPipeline;
        for (int i = 0; i < registeredNames.Length; i++) registeredSources[i] = ReadRegisteredProfile(registeredNames[i]);
        sourcesCaptured = true;
        autoCeiling = InitialCeiling();
        // A stored mode outside 0–3 is clamped rather than rejected.
        mode = Mathf.Clamp(PlayerPrefs.GetInt(ModeKey, 0), 0, 3);
        hardwareSignature = BuildHardwareSignature();
        if (PlayerPrefs.GetString(HardwareKey, "") == hardwareSignature)
        {
            // Clamping to the current ceiling stops stored history from exceeding this device's
            // estimate.
            verifiedTier = Mathf.Clamp(PlayerPrefs.GetInt(TierKey, 0), 0, autoCeiling);
            safetyCap = Mathf.Clamp(PlayerPrefs.GetInt(CapKey, 0), 0, autoCeiling);
        }
        int start = AutoStartTier();
        decisionReason = mode == 0 ? AutoStartReason() : "Manual preference";
        pendingTier = mode == 0 ? start : mode;
        // On failure tier stays 0, so Tick reports "No active tier" and measures nothing.
        if (!Apply(pendingTier))
        {
            pendingTier = 0;
            decisionReason = "Registered profile missing; existing pipeline preserved";
        }
        // Unsubscribing first keeps Release from being registered twice.
        Application.quitting -= Release;
        Application.quitting += Release;
    }

    /// <summary>
    /// Memory values are in MB. On desktop, 16000 MB, 4096 MB VRAM, 8 cores and shader level 50
    /// give 3, while 6000 MB gives 2. A reported memory of 0 skips the tier-1 test but still fails
    /// the later size test, which gives 2.
    /// </summary>
    static int InitialCeiling()
    {
        int memory = SystemInfo.systemMemorySize;
        int vram = SystemInfo.graphicsMemorySize;
        int cores = SystemInfo.processorCount;

        if (Application.platform == RuntimePlatform.WebGLPlayer) return 2;
        if (Application.isMobilePlatform)
        {
            if (memory > 0 && memory < 3500) return 1;
            if (memory < 5500 || cores < 6 || SystemInfo.graphicsShaderLevel < 45) return 2;
            return 3;
        }
        if (memory > 0 && memory < 4000) return 1;
        if (memory < 8000 || vram < 2048 || cores < 4 || SystemInfo.graphicsShaderLevel < 45) return 2;
        return 3;
    }

    /// <summary>
    /// Desktop starts at 3 only when the ceiling is 3 and the screen is at most 3686400 pixels
    /// (2560×1440); 3840×2160 starts at 2. Portable devices start at 2 unless the ceiling is 1.
    /// </summary>
    static int InitialTier()
    {
        if (autoCeiling <= 1) return 1;
        if (!Desktop) return 2;
        long pixels = (long)Screen.width * Screen.height;
        return autoCeiling == 3 && pixels <= 3686400L ? 3 : 2;
    }

    /// <summary>
    /// A change in device, GPU, memory, cores, shader level or resolution band invalidates the
    /// stored tier and cap. Screens up to 2073600 pixels (1920×1080) are band 1, up to 3686400 band
    /// 2, and larger screens band 3.
    /// </summary>
    static string BuildHardwareSignature()
    {
        long pixels = (long)Screen.width * Screen.height;
        int band = pixels <= 2073600L ? 1 : pixels <= 3686400L ? 2 : 3;
        return platform + "|" + SystemInfo.deviceModel + "|" + SystemInfo.graphicsDeviceName + "|" +
               SystemInfo.graphicsMemorySize + "|" + SystemInfo.systemMemorySize + "|" +
               SystemInfo.processorCount + "|" + SystemInfo.graphicsShaderLevel + "|" + band;
    }

    /// <summary>
    /// Verified history overrides the hardware estimate, a cap lowers it, and the result is clamped
    /// to 1..ceiling. For example, verified 3 with cap 2 and ceiling 3 starts at 2.
    /// </summary>
    static int AutoStartTier()
    {
        int start = verifiedTier > 0 ? verifiedTier : InitialTier();
        if (safetyCap > 0) start = Mathf.Min(start, safetyCap);
        return Mathf.Clamp(start, 1, Mathf.Max(1, autoCeiling));
    }

    static string AutoStartReason()
    {
        if (safetyCap > 0) return "Previous measured overload: safety cap " + safetyCap;
        return verifiedTier > 0 ? "Verified local performance history" : "Hardware estimate; no verified history";
    }

    /// <summary>
    /// All three keys are written together, so the stored tier and cap always belong to the stored
    /// signature.
    /// </summary>
    static void SaveHistory()
    {
        if (!historyDirty) return;
        PlayerPrefs.SetString(HardwareKey, hardwareSignature);
        PlayerPrefs.SetInt(TierKey, verifiedTier);
        PlayerPrefs.SetInt(CapKey, safetyCap);
        PlayerPrefs.Save();
        historyDirty = false;
    }

    static float Scale(int n)
    {
        // Render scale is 75% for tier 1, 85% for tier 2 and 100% otherwise.
        return n == 2 ? .85f : n == 1 ? .75f : 1f;
    }

    /// <summary>
    /// Non-mobile targets are 30 for tier 1 and 60 otherwise. On mobile it returns the native rate
    /// divided by the smallest divisor that brings it to or below the target. At 120 Hz tier 2 that
    /// is 60, at 90 Hz it is 45, at 165 Hz it is 55, and at 144 Hz tier 1 it is 28.
    /// </summary>
    static int Fps(int n)
    {
        int uniformTarget = n == 1 ? 30 : 60;
        if (!Application.isMobilePlatform) return uniformTarget;

        double display = Screen.currentResolution.refreshRateRatio.value;
        // A reported rate outside 24–240 Hz falls back to the uniform target.
        if (display < 24 || display > 240) return uniformTarget;

        // Keep nearly every native refresh rate (90/120/165/180 Hz) while
        // avoiding the unbounded cadence changes of Application.targetFrameRate=-1.
        int nativeRate = Mathf.RoundToInt((float)display);
        int divisor = Mathf.Max(1, Mathf.CeilToInt(nativeRate / (float)uniformTarget));
        return Mathf.Max(1, nativeRate / divisor);
    }

    /// <summary>
    /// Returns false without touching any setting if the profile is missing. Each tier's copy is
    /// created once and reused, so render scale and portable overrides are set only at creation.
    /// Evidence is reset at the end so windows measured at the old target are not mixed in.
    /// </summary>
    static bool Apply(int n)
    {
        UniversalRenderPipelineAsset source = FindProfile(ProfileName(n));
        if (source == null)
        {
            Debug.LogError("[RC2] Missing registered URP profile: " + ProfileName(n) + ". Existing pipeline preserved.");
            return false;
        }

        UniversalRenderPipelineAsset copy = copies[n];
        if (copy == null)
        {
            // Tier changes are made on an instance, so the serialized profile is never modified.
            // DontSave keeps the instance from being saved.
            copy = UnityEngine.Object.Instantiate(source);
            copy.name = "RA100_RC2_" + ProfileName(n);
            copy.hideFlags = HideFlags.DontSave;
            copy.renderScale = Scale(n);
            if (n == 3 && !Desktop)
            {
                // Portable high tier keeps a shorter shadow distance and no HDR.
                copy.shadowDistance = Application.platform == RuntimePlatform.WebGLPlayer ? 20f : 28f;
                copy.supportsHDR = false;
                if (Application.platform == RuntimePlatform.WebGLPlayer)
                    copy.msaaSampleCount = 1;
            }
            // Disable URP's generic guessing. Profile choices plus LOD
            // compensation are applied below.
            copy.useAdaptivePerformance = false;
            copies[n] = copy;
        }

        if (QualitySettings.renderPipeline != copy)
        {
            QualitySettings.renderPipeline = copy;
        }

        runtime = copy;
        tier = n;
        pendingTier = n;
        // Tier 3 keeps the original LOD bias when it is above 1.
        QualitySettings.lodBias = n == 1 ? .8f : n == 2 ? 1f : Mathf.Max(1f, oldLod);
        // With vSync off, targetFrameRate alone sets the cadence the measurements compare against.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = Fps(n);
        // Called after tier is updated because the refresh reads it.
        Rc5RefreshBuildingLod();
        ResetEvidence();
        return true;
    }

    /// <summary>
    /// Builds the UI label for a choice without applying it. For Auto it shows the queued tier when
    /// Auto is active, otherwise the tier Auto would start at. If the profile is missing, it shows
    /// the current pipeline's scale and frame target.
    /// </summary>
    public static string Describe(int selected)
    {
        int shownTier = selected == 0
            ? (mode == 0 && pendingTier > 0 ? pendingTier : AutoStartTier())
            : Mathf.Clamp(selected, 1, 3);
        UniversalRenderPipelineAsset source = FindProfile(ProfileName(shownTier));
        if (source == null)
        {
            UniversalRenderPipelineAsset existing = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            return (existing != null ? Mathf.RoundToInt(existing.renderScale * 100f) + "% " : "") +
                   RA100Language.Get("quality.scale") + " | " +
                   Application.targetFrameRate + " " + RA100Language.Get("quality.target");
        }
        string label = selected == 0
            ? RA100Language.Get("settings.auto") + ": " + RA100Language.Get(shownTier == 1 ? "settings.low" : shownTier == 2 ? "settings.mid" : "settings.high") + " | "
            : "";
        return label + Mathf.RoundToInt(Scale(shownTier) * 100f) + "% " + RA100Language.Get("quality.scale") + " | " +
               Fps(shownTier) + " " + RA100Language.Get("quality.target");
    }

    public static void Select(int selected)
    {
        // wasRunning is the running flag from the last Tick, so changes are refused during a run.
        if (!initialized || wasRunning) return;
        selected = Mathf.Clamp(selected, 0, 3);
        if (selected == mode && tier != 0) return;
        int start = selected == 0 ? AutoStartTier() : selected;
        // When the start tier equals the current one, only the mode changes. The mode is saved
        // only after a needed Apply succeeds.
        if (start != tier && !Apply(start)) return;
        mode = selected;
        pendingTier = tier;
        PlayerPrefs.SetInt(ModeKey, mode);
        PlayerPrefs.Save();
        decisionReason = mode == 0 ? AutoStartReason() : "Manual selection";
        ResetEvidence();
        if (Rc7Android) Rc7QualityLog("Selected mode=" + mode + " tier=" + tier + " cap=" + safetyCap);
    }

    static bool Rc7Android => Application.platform == RuntimePlatform.Android;

    static void Rc7QualityLog(string message)
    {
    }

    /// <summary>
    /// Clears only the current 6 s window's accumulators.
    /// </summary>
    static void ResetWindow()
    {
        seconds = 0f;
        slowSeconds = 0f;
        frames = 0;
    }

    /// <summary>
    /// Also forces the next eligible update to be discarded and warm-up to restart.
    /// </summary>
    static void ResetEvidence()
    {
        grace = 0f;
        stableRunSeconds = 0f;
        validSeconds = 0f;
        slowWindows = 0;
        lastFps = 0f;
        lastSlowFraction = 0f;
        wasEligible = false;
        ResetWindow();
    }

    /// <summary>
    /// Called every frame. Ineligible frames may apply a queued tier, while eligible frames
    /// accumulate 6 s windows that update counters and queue at most a one-step change.
    /// </summary>
    public static void Tick(bool running, bool practice, bool safe)
    {
        if (!initialized) return;
        bool started = running && !wasRunning;
        wasRunning = running;
        // On Android, warm-up is not restarted per run, but ResetEvidence after any Apply still
        // clears it.
        if (started && !Rc7Android) grace = 0f; // RC7 preserves tier warm-up evidence

        // Web/WebGL: pause measurement when tab/window is not focused
        bool appFocused = UnityEngine.Application.isFocused;

        // A time scale outside 0.95–1.05 counts as non-normal.
        if (!running || practice || !appFocused
            || Mathf.Abs(Time.timeScale - 1f) > .05f)
        {
            wasEligible = false;
            samplingState = !appFocused ? "Paused: application/game view not focused"
                : practice ? "Paused: tutorial"
                : running ? "Paused: non-normal time scale"
                : "Waiting for normal run";

            // Apply pending tier change deferred during visible gameplay
            if (!running && !practice && safe && appFocused)
            {
                if (mode == 0 && pendingTier > 0 && pendingTier != tier)
                {
                    int pendingTierToApply = pendingTier;
                    int appliedFrom = tier;
                    if (Apply(pendingTierToApply))
                    {
                        // A downgrade stores the new tier as the safety cap and drops a verified
                        // tier above it.
                        if (pendingTierToApply < appliedFrom)
                        {
                            safetyCap = pendingTierToApply;
                            if (verifiedTier > pendingTierToApply) verifiedTier = 0;
                            historyDirty = true;
                            decisionReason = "Applied downgrade: sustained measured overload";
                            if (Rc7Android) { recoveryTried = true; Rc7QualityLog("Applied " + appliedFrom + " -> " + pendingTierToApply + "; persisted cap=" + safetyCap); }
                        }
                        else
                        {
                            // recoveryTried is cleared only by Reset, so each session gets one
                            // provisional upgrade.
                            recoveryTried = true;
                            decisionReason = "Applied provisional upgrade: validate at new FPS target";
                            if (Rc7Android) Rc7QualityLog("Applied trial " + appliedFrom + " -> " + pendingTierToApply);
                        }
                    }
                    else
                    {
                        if (pendingTierToApply > appliedFrom) recoveryTried = true; // don't retry missing profile until restart
                        pendingTier = tier;
                        decisionReason = "Profile switch failed; previous tier kept";
                    }
                }
                // Runs on every safe idle frame but writes only when history changed.
                SaveHistory();
            }
            return;
        }

        if (tier == 0)
        {
            samplingState = "No active tier";
            return;
        }

        float delta = Time.unscaledDeltaTime;
        // Zero, NaN or infinite frame times would corrupt the window averages.
        if (delta <= 0f || float.IsNaN(delta) || float.IsInfinity(delta)) return;
        if (!wasEligible)
        {
            // First eligible update after start/resume is discarded.
            wasEligible = true;
            samplingState = "Resuming measurement";
            return;
        }

        // Warm-up is counted in unscaled seconds: 1.5 s on Android, 5 s elsewhere.
        float warmup = Rc7Android ? 1.5f : 5f;
        if (grace < warmup) { grace += delta; samplingState = Rc7Android ? "Android tier warm-up" : "Run warm-up (first 5 s)"; return; }

        samplingState = "Measuring normal run";
        // Max(1) keeps a target of 0 or -1 from dividing by zero.
        int target = Mathf.Max(1, Application.targetFrameRate);
        validSeconds += delta;
        seconds += delta;
        frames++;
        // A frame counts as slow when it takes longer than 1.2 target frame times; at 60 fps that
        // is 20 ms.
        if (delta > 1.2f / target) slowSeconds += delta;
        if (seconds < WindowSeconds) return;

        // For example, 300 frames in 6.1 s gives about 49.2 fps.
        lastFps = frames / seconds;
        lastSlowFraction = slowSeconds / seconds;
        // At a target of 60, a window is overloaded below 51 fps with over 25% slow time, and
        // healthy at 57.6 fps or more with under 6% slow time. A window between the two resets
        // both counters.
        bool overloaded = lastFps < target * .85f && lastSlowFraction > .25f;
        bool healthy = lastFps >= target * .96f && lastSlowFraction < .06f;
        slowWindows = overloaded ? Mathf.Min(DownWindows, slowWindows + 1) : 0;
        stableRunSeconds = healthy ? Mathf.Min(PromoteSeconds, stableRunSeconds + WindowSeconds) : 0f;

        // Architecture: a measurement window may only REQUEST; it never assigns
        // QualitySettings. The next Tick applies the request during a safe,
        // focused, non-running interval. Downgrade hysteresis is unchanged.
        if (mode == 0)
        {
            // Android also downgrades after 2 overloaded windows if fps is below 70% of the target
            // (42 at 60).
            bool rc7SevereAndroidOverload = Rc7Android && slowWindows >= 2 && lastFps < target * .70f;
            if (Rc7Android)
                Rc7QualityLog("tier=" + tier + " target=" + target + " fps=" + lastFps.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) +
                    " slowWindows=" + slowWindows + " pending=" + pendingTier + " valid=" + validSeconds.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + "s");
            if ((slowWindows >= DownWindows || rc7SevereAndroidOverload) && tier > 1)
            {
                // Queues only one step down, and not when a lower tier is already queued.
                if (pendingTier >= tier) { pendingTier = tier - 1; decisionReason = rc7SevereAndroidOverload ? "Queued Android severe overload downgrade; waiting for safe boundary" : "Queued downgrade: 4 x 6 s overload; waiting for safe boundary"; if (Rc7Android) Rc7QualityLog("Queued " + tier + " -> " + pendingTier + "; " + decisionReason); }
            }
            else if (slowWindows >= DownWindows && tier == 1)
            {
                // At tier 1 there is no lower profile, so only history is adjusted and a cap of 1
                // is stored.
                if (verifiedTier == tier) { verifiedTier = 0; historyDirty = true; }
                safetyCap = 1; historyDirty = true;
                decisionReason = "Minimum tier overloaded; content optimization required";
            }
            else if (pendingTier == tier && stableRunSeconds >= PromoteSeconds)
            {
                // Verifying a tier raises a cap below it to the current tier.
                if (verifiedTier != tier || (safetyCap > 0 && safetyCap < tier)) { verifiedTier = tier; if (safetyCap>0&&safetyCap<tier) safetyCap=tier; historyDirty=true; decisionReason="Tier verified: 30 s healthy normal-run measurements"; }
                // Five consecutive healthy windows (30 s) queue a single step up below the
                // ceiling. On Android this also requires a tier under any cap.
                if (!recoveryTried && tier < autoCeiling)
                {
                    // Android: tier just applied from downgrade, prevent immediate re-escalation
                    if (!Rc7Android || safetyCap == 0 || tier < safetyCap)
                    {
                        pendingTier = tier + 1;
                        decisionReason = "Queued one provisional upgrade: 30 s healthy; waiting for safe boundary";
                    }
                }
            }
            // Any later window that is not healthy cancels the queued upgrade before it is
            // applied.
            if (pendingTier > tier && !healthy)
            {
                // Later abnormal sample cancels the not-yet-applied increase.
                pendingTier = tier;
                decisionReason = "Provisional upgrade cancelled: later sample not healthy";
            }
        }

        ResetWindow();
    }

    /// <summary>
    /// Runs on quit and from Reset. It restores the LOD arrays, then the pipeline (only if our copy
    /// is still active), destroys the copies, clears the snapshot and restores frame rate, vSync
    /// and LOD bias.
    /// </summary>
    static void Release()
    {
        TelbeLio.Performance.RA26Rc6dDecor.EndSession();
        if (!initialized) return;
        foreach(var entry in rc5BuildingLods) if(entry.Key!=null) entry.Key.SetLODs(entry.Value);
        rc5BuildingLods.Clear();rc6Verified.Clear();rc6VerifiedLods=0;rc5LodScene=-1;rc5LodTier=-1;
        if (runtime != null && QualitySettings.renderPipeline == runtime)
        {
            QualitySettings.renderPipeline = previous;
        }
        for (int i = 1; i < copies.Length; i++)
        {
            if (copies[i] != null)
            {
                // Destroy is used during play and DestroyImmediate outside play, where Destroy is
                // not allowed.
                if (Application.isPlaying) UnityEngine.Object.Destroy(copies[i]);
                else UnityEngine.Object.DestroyImmediate(copies[i]);
            }
            copies[i] = null;
        }
        for (int i = 0; i < registeredSources.Length; i++) registeredSources[i] = null;
        sourcesCaptured = false;
        runtime = null;
        Application.targetFrameRate = oldFps;
        QualitySettings.vSyncCount = oldVsync;
        QualitySettings.lodBias = oldLod;
        Application.quitting -= Release;
        initialized = false;
    }
}
