/*
 * Pools the visual parts of street hazards and pedestrians so they can be reused instead of being
 * rebuilt each time one spawns. One enabled instance registers itself as the static active core in
 * OnEnable and creates a parking root in its own scene. Start then prewarms ordinary pedestrian
 * visuals, catalog character models, classic hazard roots and obstacle skins, one per frame, until
 * the game starts running. The static entry points record each handed-out visual as a lease keyed
 * by the receiving root's instance id. RetireHazard and RecycleBeforeDestroy use those leases to
 * park the visuals again, and destroy visuals beyond the per-kind idle caps, while Update keeps
 * leased NPC animators in their role state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Every pool and counter lives on the instance, and the static members reach it through the active
/// field, so at most one enabled core serves calls at a time.
/// </summary>
[DisallowMultipleComponent]
public sealed class RA26PerformanceCoreV1 : MonoBehaviour
{
	[Header("NPC role animation (visuals only; physics unchanged)")]
	[Tooltip("Legacy serialized field. NOT used to assign any NPC clip.")] [HideInInspector]
	public AnimationClip npcHumanoidWalkingClip;
	/// <summary>
	/// Gates the NPC role and direct-spawn logs, and only in debug builds.
	/// </summary>
	public bool npcWalkDiagnostics;
	[Header("Diagnostics (off in release)")] public bool debugEvents;
	/// <summary>
	/// When set in a debug build, Update logs every counter once per 15 unscaled seconds.
	/// </summary>
	public bool periodicCounters;

	/// <summary>
	/// The instance that the static API works on; OnEnable sets it and OnDisable clears it.
	/// </summary>
	private static RA26PerformanceCoreV1 active;
	private GameManager game;
	private KosanAdamV091CharacterSelection selection;
	private KA10NPCSpawnVisualV3 npcSettings;
	private KA10EnvironmentV1ObstacleSkin skinSettings;
	private KA10FinalPropTrimV1 detailSettings;
	/// <summary>
	/// Hidden root created in OnEnable that holds every idle pooled object; destroying it in
	/// OnDisable takes all parked objects with it.
	/// </summary>
	private Transform parking;
	/// <summary>
	/// True only while the Start prewarm coroutine is running; the finally block and OnDisable both
	/// reset it.
	/// </summary>
	private bool v99Prewarming;
	[Header("NPC / exact character catalog")]
	[Min(0)] public int prewarmEachCharacter = 1;
	/// <summary>
	/// IdleNpc destroys a returned model once its character's idle stack already holds this many.
	/// </summary>
	[Min(0)] public int maxIdleEachCharacter = 3;
	[Header("Pedestrian mix - ordinary people / catalog NPC")]
	[Tooltip("Number of ordinary pedestrians in each scheduled pedestrian cycle. Does not change pedestrian wave frequency.")] [Range(1,6)] public int ordinaryPedestriansPerCycle = 3;
	[Tooltip("Number of central-catalog characters in each scheduled pedestrian cycle. The player character remains excluded.")] [Range(1,6)] public int catalogCharactersPerCycle = 2;
	[Range(0.2f,2f)] public float npcWalkSpeed = 1.0f;
	[Tooltip("Legacy serialized field, never used as fallback.")] [HideInInspector] [Range(0.2f,1f)]
	public float npcFallbackStrideSpeed = 0.48f;
	[Header("V3 - ordinary pedestrian visual pooling")]
	[Range(0,4)] public int v3PrewarmOrdinaryPerStyle = 2;
	[Range(0,12)] public int v3MaxIdleOrdinaryPerStyle = 5;
	[Header("Obstacle visuals")] [Min(0)] public int prewarmEachObstacleSkin = 1;
	/// <summary>
	/// IdleSkin destroys a returned skin once that prefab's idle stack holds this many.
	/// </summary>
	[Min(0)] public int maxIdleEachObstacleSkin = 5;
	/// <summary>
	/// Catalog characters that may appear as NPCs, rebuilt only when the selection or the character
	/// count changes.
	/// </summary>
	private readonly List<KosanAdamV094ProjectConfig.CharacterDefinition> candidates = new List<KosanAdamV094ProjectConfig.CharacterDefinition>(16);
	/// <summary>
	/// These sentinels cannot match a real selection or count, so the first
	/// RebuildCandidatesIfNeeded call always fills the list.
	/// </summary>
	private int previousSelected = int.MinValue;
	private int previousCharacterCount = -1;
	/// <summary>
	/// Grows by one per catalog NPC; its value modulo the candidate count picks characters in turn.
	/// </summary>
	private int nextNpc;
	private int npcNew;
	private int npcReused;
	private int npcReturned;
	private int directAttempts;
	private int directSucceeded;
	private int directRejected;
	private int directSceneMismatch;
	private int directRejectLogCount;
	private int pedestrianOpportunities;
	private int ordinaryPedestrianCount;
	private int catalogPedestrianCount;
	private int catalogPedestrianFallbackCount;
	private int skinNew;
	private int skinReused;
	private int skinReturned;
	private int ordinaryVisualNew;
	private int ordinaryVisualReused;
	private int ordinaryVisualReturned;
	private float nextStatsTime;
	/// <summary>
	/// Hash of the full state path, compared against AnimatorStateInfo.fullPathHash and passed to
	/// HasState and Play on layer 0.
	/// </summary>
	private static readonly int NpcRoleStateHash = Animator.StringToHash("Base Layer.NpcRole");
	/// <summary>
	/// Idle cap for hazard roots of each kind, fixed rather than taken from the inspector.
	/// </summary>
	private const int IdlePerVariant = 4;
	private KosanAdamV093RescueDirector rescueDirector;
	/// <summary>
	/// One idle stack per hazard kind 0..3; kind 3 is the low obstacle and 0..2 are classic kinds
	/// (see BuildRoot).
	/// </summary>
	private readonly Stack<GameObject>[] rootIdle = new Stack<GameObject>[] {
		new Stack<GameObject>(), new Stack<GameObject>(), new Stack<GameObject>(), new Stack<GameObject>()
	};
	/// <summary>
	/// Maps a leased hazard root's instance id to its kind, so RetireHazard knows which stack to
	/// return it to.
	/// </summary>
	private readonly Dictionary<int, int> rootLeases = new Dictionary<int, int>();
	private int rootCreated;
	private int rootMiss;
	private int rootReused;
	private int rootReturned;
	private int rootDiscarded;
	private int rootPeak;
	/// <summary>
	/// One idle stack per pedestrian Style, indexed by the enum's integer value; casts outside 0..2
	/// are rejected.
	/// </summary>
	private readonly Stack<OrdinaryVisual>[] ordinaryVisualIdle = new Stack<OrdinaryVisual>[]
	{
		new Stack<OrdinaryVisual>(), new Stack<OrdinaryVisual>(), new Stack<OrdinaryVisual>()
	};
	private readonly Dictionary<int, OrdinaryVisual> ordinaryVisualLeases = new Dictionary<int, OrdinaryVisual>();
	/// <summary>
	/// Idle NPC models grouped by character id with ordinal comparison, so ids must match exactly
	/// in case.
	/// </summary>
	private readonly Dictionary<string, Stack<NpcVisual>> npcIdle = new Dictionary<string, Stack<NpcVisual>>(System.StringComparer.Ordinal);
	private readonly Dictionary<int, NpcVisual> npcLeases = new Dictionary<int, NpcVisual>();
	/// <summary>
	/// Idle skins grouped by the prefab they were instantiated from.
	/// </summary>
	private readonly Dictionary<GameObject, Stack<SkinVisual>> skinIdle = new Dictionary<GameObject, Stack<SkinVisual>>();
	private readonly Dictionary<int, SkinVisual> skinLeases = new Dictionary<int, SkinVisual>();
	/// <summary>
	/// A pooled character model plus the local transform captured after calibration, which is
	/// restored each time it is attached or parked.
	/// </summary>
	private sealed class NpcVisual
	{
		public string id;
		public GameObject model;
		public Vector3 localOffset;
		public Vector3 localScale;
		public Quaternion localRotation;
		public NpcAnimatorPlan[] animationPlans;
	}
	/// <summary>
	/// Per-Animator playback settings decided once when the model is built and reapplied on every
	/// lease.
	/// </summary>
	private sealed class NpcAnimatorPlan
	{
		public Animator animator;
		public float speed;
		public string mode;
	}
	private sealed class OrdinaryVisual
	{
		public int style;
		public GameObject model;
	}
	/// <summary>
	/// A pooled obstacle skin. While it is leased, restoreRenderers holds, in its first
	/// restoreCount slots, the hazard's own renderers that were hidden to show the skin.
	/// </summary>
	private sealed class SkinVisual
	{
		public GameObject prefab;
		public GameObject model;
		public MeshRenderer[] restoreRenderers;
		public int restoreCount;
	}
	/// <summary>
	/// Lets other code tell that prewarm work is still spread over frames; it reads false as soon
	/// as the core is disabled.
	/// </summary>
	public bool V99IsPrewarming => isActiveAndEnabled && v99Prewarming;
	/// <summary>
	/// True only when the core runs in the owner's scene, the owner is the single skin component
	/// OnEnable chose, and the rescue director is active; IsRunningIn is checked first, so active
	/// is non-null by the time it is dereferenced.
	/// </summary>
	public static bool OwnsSkin(KA10EnvironmentV1ObstacleSkin owner)
	{
		return owner != null
			&& IsRunningIn(owner.gameObject.scene)
			&& active.skinSettings == owner
			&& active.rescueDirector != null
			&& active.rescueDirector.isActiveAndEnabled;
	}
	/// <summary>
	/// Debug summary of the hazard root pool; idle sums all four kind stacks, and peak is the
	/// largest number of roots leased at once.
	/// </summary>
	public static string RootStats
	{
		get
		{
			if (active == null || !active.isActiveAndEnabled) return "Core inactive";
			int idle = 0;
			foreach (Stack<GameObject> stack in active.rootIdle) idle += stack.Count;
			return "new=" + active.rootCreated + " miss=" + active.rootMiss + " reuse=" + active.rootReused +
				" return=" + active.rootReturned + " discard=" + active.rootDiscarded +
				" active=" + active.rootLeases.Count + " idle=" + idle + " peak=" + active.rootPeak;
		}
	}
	/// <summary>
	/// NpcStats, CitizenStats and SkinStats read only the counters and lease counts, and report
	/// inactive only when no core is registered.
	/// </summary>
	public static string NpcStats
	{
		get
		{
			return active == null ? "Core inactive"
				: "new=" + active.npcNew + " reuse=" + active.npcReused +
				  " return=" + active.npcReturned + " active=" + active.npcLeases.Count;
		}
	}

	public static string CitizenStats
	{
		get
		{
			return active == null ? "Core inactive"
				: "new=" + active.ordinaryVisualNew + " reuse=" + active.ordinaryVisualReused +
				  " return=" + active.ordinaryVisualReturned + " active=" + active.ordinaryVisualLeases.Count;
		}
	}

	public static string SkinStats
	{
		get
		{
			return active == null ? "Core inactive"
				: "new=" + active.skinNew + " reuse=" + active.skinReused +
				  " return=" + active.skinReturned + " active=" + active.skinLeases.Count;
		}
	}

	/// <summary>
	/// Reports which obstacle skin component the core settled on; the fallback text covers both no
	/// candidate and more than one.
	/// </summary>
	public static string SkinOwner
	{
		get
		{
			if (active == null) return "Core inactive";
			return OwnsSkin(active.skinSettings) ? "Birth / " + active.skinSettings.gameObject.name : "Legacy scanner (no unique owner)";
		}
	}
	/// <summary>
	/// Compares scene handles, so a core in one loaded scene ignores objects that belong to
	/// another.
	/// </summary>
	public static bool IsRunningIn(Scene scene)
	{
		return active != null && active.isActiveAndEnabled && active.gameObject.scene.handle == scene.handle;
	}
	/// <summary>
	/// Outside play mode nothing is registered. A second enabled core disables itself here, so the
	/// first keeps the static slot.
	/// </summary>
	private void OnEnable()
	{
		if (!Application.isPlaying) return;
		if (active != null && active != this && active.isActiveAndEnabled)
		{
			Debug.LogError("[RA26 CORE] Only one active Performance Core may exist; disabling duplicate.", this);
			enabled = false;
			return;
		}
		active = this;
		game = GetComponent<GameManager>();
		selection = GetComponent<KosanAdamV091CharacterSelection>();
		npcSettings = GetComponent<KA10NPCSpawnVisualV3>();
		rescueDirector = GetComponent<KosanAdamV093RescueDirector>();		skinSettings = null;
		// Accepts exactly one active obstacle skin in this scene. Finding a second one clears the
		// choice and stops, so two candidates leave skinSettings null and no skinning happens.
		foreach (KA10EnvironmentV1ObstacleSkin candidate in Object.FindObjectsByType<KA10EnvironmentV1ObstacleSkin>(FindObjectsSortMode.None))
		{
			if (candidate == null || !candidate.isActiveAndEnabled || candidate.gameObject.scene != gameObject.scene) continue;
			if (skinSettings != null)
			{
				skinSettings = null; // Ownership ambiguity is forbidden.
				break;
			}
			skinSettings = candidate;
		}
		detailSettings = GetComponent<KA10FinalPropTrimV1>();
		// These three are required; the skin, trim and rescue components are optional and are
		// checked where they are used.
		if (game == null || selection == null || npcSettings == null || !npcSettings.isActiveAndEnabled)
		{
			Debug.LogError("[RA26 CORE] Missing GameManager / CharacterSelection / enabled NPC V3; core disabled without changing existing gameplay.", this);
			active = null;
			enabled = false;
			return;
		}
		// Parking sits at the world origin with identity rotation and unit scale, so a world-space
		// offset applied under it equals a local one; BuildNpcVisual depends on this.
		GameObject root = new GameObject("RA26_VISUAL_POOL_RUNTIME");
		root.transform.position = Vector3.zero;
		root.transform.rotation = Quaternion.identity;
		root.transform.localScale = Vector3.one;
		if (root.scene.handle != gameObject.scene.handle) SceneManager.MoveGameObjectToScene(root, gameObject.scene);
		parking = root.transform;
		// The first periodic counter log comes 15 unscaled seconds after enabling.
		nextStatsTime = Time.unscaledTime + 15f;
	}
	/// <summary>
	/// Prewarms the pools one object per frame to spread the instantiate cost. Every loop returns
	/// early once the game is running, so prewarm never competes with play.
	/// </summary>
	private System.Collections.IEnumerator Start()
	{
		v99Prewarming = true;
		try
		{
			// A duplicate core or a failed OnEnable leaves nothing to prewarm.
			if (active != this || parking == null) yield break;
			KosanAdamV094ProjectConfig config = selection.projectConfig;
			if (config == null) yield break;
			for (int style = 0; style < ordinaryVisualIdle.Length; style++)
			{
				// Each of the three styles gets up to the clamped count of inactive visuals,
				// pushed straight onto its idle stack.
				for (int i = 0; i < Mathf.Clamp(v3PrewarmOrdinaryPerStyle, 0, 4); i++)
				{
					if (game != null && game.IsRunning) yield break;
					GameObject ordinary = KosanAdamV0942sPedestrianFactory
						.BuildOrdinaryVisualForPool((KosanAdamV0942sPedestrianFactory.Style)style, parking);
					if (ordinary != null)
					{
						ordinary.SetActive(false);
						ordinaryVisualIdle[style].Push(new OrdinaryVisual { style = style, model = ordinary });
						ordinaryVisualNew++;
					}
					yield return null;
				}
			}
			// Only indexes that both the selection and the config know about are visited.
			int count = Mathf.Min(selection.CharacterCount, config.Count);
			for (int i = 0; i < count; i++)
			{
				KosanAdamV094ProjectConfig.CharacterDefinition def = config.At(i);
				if (def == null || def.visualPrefab == null || !selection.IsSelectable(i)) continue;
				// The selected player character is not skipped here; IsSelectable is the only
				// filter.
				for (int j = 0; j < Mathf.Clamp(prewarmEachCharacter, 0, 3); j++)
				{
					if (game != null && game.IsRunning) yield break;
					NpcVisual visual = BuildNpcVisual(def);
					if (visual != null) IdleNpc(visual);
					yield return null;
				}
			}
			// Hazard roots are built only when this core owns the skin component and the rescue
			// director uses visible obstacles, one root per kind.
			if (OwnsSkin(skinSettings) && rescueDirector.useV0934VisibleObstacles)
			{
				for (int kind = 0; kind < rootIdle.Length; kind++)
				{
					if (active != this || parking == null || (game != null && game.IsRunning)) yield break;
					GameObject root = BuildRoot(kind);
					if (root != null) rootIdle[kind].Push(root);
					yield return null;
				}
			}
			// The skins need an enabled skin component; a missing one ends prewarm here.
			if (skinSettings == null || !skinSettings.enabledSkins || !skinSettings.isActiveAndEnabled) yield break;
			GameObject[] skins =
			{
				skinSettings.lowJumpBarrier, skinSettings.highConstructionBarrier,
				skinSettings.cargoCrates, skinSettings.largeStreetBin
			};
			for (int i = 0; i < skins.Length; i++)
			{
				if (skins[i] == null) continue;
				bool duplicate = false;
				// A prefab assigned to more than one slot is prewarmed only at its first slot.
				for (int p = 0; p < i; p++) if (skins[p] == skins[i]) duplicate = true;
				if (duplicate) continue;
				for (int j = 0; j < Mathf.Clamp(prewarmEachObstacleSkin, 0, 4); j++)
				{
					if (game != null && game.IsRunning) yield break;
					SkinVisual visual = BuildSkin(skins[i]);
					if (visual != null) IdleSkin(visual);
					yield return null;
				}
			}
			if (debugEvents) Debug.Log("[RA26 CORE] Prewarm finished, no scenes scanned.", this);
		}
		finally
		{
			v99Prewarming = false;
		}
	}
	/// <summary>
	/// The animation upkeep runs every frame; the counter log is limited to debug builds with
	/// periodicCounters set.
	/// </summary>
	private void Update()
	{
		MaintainNpcRoleAnimations();
		if (!Debug.isDebugBuild || !periodicCounters || Time.unscaledTime < nextStatsTime) return;
		nextStatsTime = Time.unscaledTime + 15f;
		Debug.Log("[RA26 CORE] NPC new=" + npcNew + " reused=" + npcReused + " returned=" + npcReturned +
			" active=" + npcLeases.Count +
			" | DIRECT attempts=" + directAttempts + " success=" + directSucceeded + " rejected=" + directRejected + " sceneMismatch=" + directSceneMismatch +
			" | PEDESTRIAN MIX ordinary=" + ordinaryPedestrianCount + " catalog=" + catalogPedestrianCount +
			" fallback=" + catalogPedestrianFallbackCount + " opportunities=" + pedestrianOpportunities +
			" desired=" + Mathf.Clamp(ordinaryPedestriansPerCycle, 1, 6) + ":" + Mathf.Clamp(catalogCharactersPerCycle, 1, 6) +
			" | ordinary visual new=" + ordinaryVisualNew + " reused=" + ordinaryVisualReused +
			" returned=" + ordinaryVisualReturned + " active=" + ordinaryVisualLeases.Count +
			" | skin new=" + skinNew + " reused=" + skinReused + " returned=" + skinReturned +
			" active=" + skinLeases.Count, this);
	}
	/// <summary>
	/// Keeps every leased, visible NPC in its role state. An animator that has left NpcRole, or
	/// whose non-looping clip has reached 0.999 normalized time, is restarted from the beginning.
	/// </summary>
	private void MaintainNpcRoleAnimations()
	{
		if (npcLeases.Count == 0) return;
		foreach (KeyValuePair<int, NpcVisual> pair in npcLeases)
		{
			NpcVisual visual = pair.Value;
			if (visual == null || visual.model == null || !visual.model.activeInHierarchy || visual.animationPlans == null) continue;
			foreach (NpcAnimatorPlan plan in visual.animationPlans)
			{
				Animator animator = plan.animator;
				// Skipping animators mid-transition avoids cutting off a blend the controller
				// started itself.
				if (animator == null || !animator.isActiveAndEnabled || !animator.gameObject.activeInHierarchy || animator.IsInTransition(0)) continue;
				AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
				// Re-enter the explicit role state without adding physics or gameplay side effects.
				if (state.fullPathHash != NpcRoleStateHash || (!state.loop && state.normalizedTime >= 0.999f))
				{
					if (animator.HasState(0, NpcRoleStateHash)) animator.Play(NpcRoleStateHash, 0, 0f);
				}
			}
		}
	}
	/// <summary>
	/// Destroying parking removes every idle object. The lease maps are cleared without touching
	/// leased visuals, so those stay on their roots and are no longer returned.
	/// </summary>
	private void OnDisable()
	{
		v99Prewarming = false;
		if (!Application.isPlaying) return;
		if (active == this) active = null;
		if (parking != null) Destroy(parking.gameObject);
		parking = null;
		npcLeases.Clear(); skinLeases.Clear(); npcIdle.Clear(); skinIdle.Clear();
		ordinaryVisualLeases.Clear();
		foreach (Stack<OrdinaryVisual> stack in ordinaryVisualIdle) stack.Clear();
		rootLeases.Clear();
		foreach (Stack<GameObject> stack in rootIdle) stack.Clear();
	}

	/// <summary>
	/// Hands out a parked ordinary visual for a style, reset under the given root and registered as
	/// that root's lease. Null means the pool is empty or the core cannot serve this scene, and the
	/// caller has to build its own.
	/// </summary>
	public static GameObject TakeOrdinaryPedestrianVisual(KosanAdamV0942sPedestrianFactory.Style style, GameObject root)
	{
		if (active == null || !active.isActiveAndEnabled || active.parking == null || root == null
			|| !IsRunningIn(root.scene)) return null;
		int index = (int)style;
		if (index < 0 || index >= active.ordinaryVisualIdle.Length) return null;
		Stack<OrdinaryVisual> stack = active.ordinaryVisualIdle[index];
		// Entries whose models were destroyed while parked are dropped until a live one is found.
		while (stack.Count > 0)
		{
			OrdinaryVisual visual = stack.Pop();
			if (visual == null || visual.model == null) continue;
			Transform t = visual.model.transform;
			t.SetParent(root.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			// Motion state from the previous use is reset before the model becomes visible again.
			KosanAdamV0942sPedestrianMotion motion = visual.model.GetComponent<KosanAdamV0942sPedestrianMotion>();
			if (motion != null) motion.RestartForPool();
			visual.model.SetActive(true);
			active.ordinaryVisualLeases[root.GetInstanceID()] = visual;
			active.ordinaryVisualReused++;
			return visual.model;
		}
		return null;
	}

	/// <summary>
	/// Registers a visual the caller built itself as a lease, so it can enter the pool when its
	/// root is recycled; it counts toward ordinaryVisualNew.
	/// </summary>
	public static void RegisterOrdinaryPedestrianVisual(KosanAdamV0942sPedestrianFactory.Style style, GameObject root, GameObject model)
	{
		if (active == null || !active.isActiveAndEnabled || active.parking == null || root == null || model == null
			|| !IsRunningIn(root.scene)) return;
		int index = (int)style;
		if (index < 0 || index >= active.ordinaryVisualIdle.Length) return;
		active.ordinaryVisualLeases[root.GetInstanceID()] = new OrdinaryVisual { style = index, model = model };
		active.ordinaryVisualNew++;
	}
	/// <summary>
	/// Parks a returned ordinary visual, or destroys it when parking is gone, the style index is
	/// out of range, or the style's stack is already at v3MaxIdleOrdinaryPerStyle.
	/// </summary>
	private void ReturnOrdinaryPedestrianVisual(OrdinaryVisual visual)
	{
		if (visual == null || visual.model == null) return;
		int index = visual.style;
		if (parking == null || index < 0 || index >= ordinaryVisualIdle.Length || ordinaryVisualIdle[index].Count >= v3MaxIdleOrdinaryPerStyle)
		{
			Destroy(visual.model);
			return;
		}
		visual.model.SetActive(false);
		Transform t = visual.model.transform;
		t.SetParent(parking, false);
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		ordinaryVisualIdle[index].Push(visual);
	}
	/// <summary>
	/// Decides whether this pedestrian opportunity becomes a catalog character. False means no NPC
	/// was made, either because the slot belongs to an ordinary pedestrian or because creation
	/// failed.
	/// </summary>
	public static bool TryCreateDirectPedestrian(KosanAdamV0942sPedestrianFactory.Style style, Vector3 at, out GameObject result)
	{
		result = null;
		if (active == null || !active.isActiveAndEnabled || active.parking == null) return false;
		active.directAttempts++;
		// A scene mismatch is counted but not refused: TryMakeNpcRoot moves the new root into the
		// core's scene. The warning is logged only on the first mismatch.
		if (active.gameObject.scene.handle != SceneManager.GetActiveScene().handle)
		{
			active.directSceneMismatch++;
			if (Debug.isDebugBuild && active.npcWalkDiagnostics && active.directSceneMismatch == 1)
				Debug.LogWarning("[RA26 FLOW] active scene differs from GameManager scene; spawning NPC into the GameManager scene.", active);
		}
		// Every call advances the cycle here, including calls that end in a failed creation.
		if (!active.ShouldUseCatalogPedestrian())
		{
			active.ordinaryPedestrianCount++;
			return false;
		}
		bool created = active.TryMakeNpcRoot(style, at, out result);
		if (created) { active.directSucceeded++; active.catalogPedestrianCount++; }
		else { active.directRejected++; active.catalogPedestrianFallbackCount++; }
		return created;
	}

	/// <summary>
	/// Picks which positions in each cycle of ordinary + catalog opportunities go to catalog
	/// characters, with both counts clamped to 1..6.
	/// </summary>
	private bool ShouldUseCatalogPedestrian()
	{
		int ordinary = Mathf.Clamp(ordinaryPedestriansPerCycle, 1, 6);
		int catalog = Mathf.Clamp(catalogCharactersPerCycle, 1, 6);
		int cycle = ordinary + catalog;
		int position = pedestrianOpportunities % cycle;
		pedestrianOpportunities++;
		// Deterministic even spread of catalog slots over the cycle; no Random calls, seeds or dynamic allocation.
		int half = cycle / 2;
		// A slot is catalog when the rounded catalog share grows across it. With 3 ordinary and 2
		// catalog the cycle is 5 and half is 2; positions 0..4 give before/after 0/0, 0/1, 1/1,
		// 1/2, 2/2, so positions 1 and 3 are catalog.
		int before = (position * catalog + half) / cycle;
		int after = ((position + 1) * catalog + half) / cycle;
		return after > before;
	}
	/// <summary>
	/// Rebuilds the candidate list from the config, leaving out the player's selected index,
	/// unselectable indexes and definitions without a visual prefab.
	/// </summary>
	private void RebuildCandidatesIfNeeded()
	{
		if (selection == null || selection.projectConfig == null)
		{
			candidates.Clear();
			return;
		}
		int selected = selection.SelectedCharacterIndex;
		int total = Mathf.Min(selection.CharacterCount, selection.projectConfig.Count);
		// Unchanged selection and count keep the cached list and the round-robin position.
		if (selected == previousSelected && total == previousCharacterCount) return;
		previousSelected = selected;
		previousCharacterCount = total;
		candidates.Clear();
		for (int i = 0; i < total; i++)
		{
			if (i == selected || !selection.IsSelectable(i)) continue;
			KosanAdamV094ProjectConfig.CharacterDefinition def = selection.projectConfig.At(i);
			if (def != null && def.visualPrefab != null) candidates.Add(def);
		}
	}
	/// <summary>
	/// Builds a trigger-only NPC root tagged Obstacle at the requested position and attaches a
	/// pooled catalog model to it. Every failure is reported and returns false.
	/// </summary>
	private bool TryMakeNpcRoot(KosanAdamV0942sPedestrianFactory.Style style, Vector3 at, out GameObject root)
	{
		root = null;
		if (npcSettings == null || !npcSettings.isActiveAndEnabled) { ReportDirectReject("NPC Settings V3 unavailable"); return false; }
		RebuildCandidatesIfNeeded();
		if (candidates.Count == 0) { ReportDirectReject("no eligible catalog candidates; selected=" + (selection != null ? selection.SelectedCharacterIndex.ToString() : "NO_SELECTION") + " count=" + (selection != null ? selection.CharacterCount : 0)); return false; }
		// Round-robin over the candidates; after the list is rebuilt the same counter simply
		// continues modulo the new count.
		KosanAdamV094ProjectConfig.CharacterDefinition def = candidates[nextNpc++ % candidates.Count];
		NpcVisual visual = AcquireNpc(def);
		if (visual == null) { ReportDirectReject("pool acquisition failed for id=" + def.id); return false; }
		GameObject npcRoot = null;
		try
		{
			// The style picks one of three fixed name labels; any style other than Commuter or
			// Tourist uses the third.
			string label = style == KosanAdamV0942sPedestrianFactory.Style.Commuter ? "ISE_GIDEN" :
				(style == KosanAdamV0942sPedestrianFactory.Style.Tourist ? "TURIST" : "YURUYEN");
			npcRoot = new GameObject("V0942S_YAYA_" + label);
			if (npcRoot.scene.handle != gameObject.scene.handle) SceneManager.MoveGameObjectToScene(npcRoot, gameObject.scene);
			npcRoot.tag = "Obstacle";
			npcRoot.transform.position = at;
			// The collider is a trigger, so the NPC is detected by overlap and is not a solid
			// body.
			BoxCollider col = npcRoot.AddComponent<BoxCollider>();
			col.isTrigger = true; col.center = new Vector3(0f, .4f, 0f); col.size = new Vector3(.76f, 2.05f, .79f);
			AttachNpc(npcRoot, visual);
			npcLeases[npcRoot.GetInstanceID()] = visual; root = npcRoot;
			return true;
		}
		catch (System.Exception error)
		{
			// On failure the half-built root is destroyed and the model goes back to its idle
			// stack.
			if (npcRoot != null) Destroy(npcRoot);
			IdleNpc(visual);
			Debug.LogError("[RA26 CORE] NPC create failed; using original pedestrian. " + error.Message, this);
			return false;
		}
	}
	/// <summary>
	/// Prints at most 12 rejection warnings over the core's lifetime, and only in debug builds with
	/// a diagnostics flag set.
	/// </summary>
	private void ReportDirectReject(string reason)
	{
		if (!Debug.isDebugBuild || (!npcWalkDiagnostics && !debugEvents) || directRejectLogCount >= 12) return;
		directRejectLogCount++;
		Debug.LogWarning("[RA26 FLOW] NPC direct request rejected: " + reason, this);
	}
	/// <summary>
	/// Pops idle models for this character id until a live one appears, and builds a new model when
	/// none is left.
	/// </summary>
	private NpcVisual AcquireNpc(KosanAdamV094ProjectConfig.CharacterDefinition def)
	{
		Stack<NpcVisual> stack;
		if (npcIdle.TryGetValue(def.id, out stack))
			while (stack.Count > 0) { NpcVisual v = stack.Pop(); if (v != null && v.model != null) { npcReused++; return v; } }
		return BuildNpcVisual(def);
	}
	/// <summary>
	/// Instantiates a character under parking and turns it into an inert, shadowless,
	/// height-calibrated visual. Any exception, including a failed animation check, destroys the
	/// partial model and returns null.
	/// </summary>
	private NpcVisual BuildNpcVisual(KosanAdamV094ProjectConfig.CharacterDefinition def)
	{
		if (def == null || def.visualPrefab == null || string.IsNullOrEmpty(def.id) || parking == null) return null;
		GameObject model = null;
		try
		{
			model = Object.Instantiate(def.visualPrefab, parking, false);
			model.name = "RA26_NPC_" + def.id;
			model.transform.localPosition = Vector3.zero;
			// The yaw correction is applied on top of the prefab's own rotation.
			model.transform.localRotation = Quaternion.Euler(0f, npcSettings.npcYawCorrection, 0f) * model.transform.localRotation;
			foreach (Collider c in model.GetComponentsInChildren<Collider>(true)) c.enabled = false;
			foreach (Rigidbody rb in model.GetComponentsInChildren<Rigidbody>(true)) { rb.isKinematic = true; rb.detectCollisions = false; }
			// Every script on the model is disabled, so only the Animators that
			// PrepareNpcAnimation re-enables keep running; the profile is still readable because
			// disabled components stay reachable.
			foreach (MonoBehaviour behaviour in model.GetComponentsInChildren<MonoBehaviour>(true)) behaviour.enabled = false;
			NpcAnimatorPlan[] plans = PrepareNpcAnimation(model, def);
			foreach (Renderer r in model.GetComponentsInChildren<Renderer>(true)) { r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false; SkinnedMeshRenderer skin = r as SkinnedMeshRenderer; if (skin != null) skin.updateWhenOffscreen = false; }
			Bounds bounds;
			// Bounds shorter than 3 cm count as no visible mesh and reject the character.
			if (!TryBounds(model, out bounds) || bounds.size.y < .03f) throw new System.InvalidOperationException("NPC visible bounds unavailable");
			if (def.calibrateGameplayHeight && def.gameplayHeightMeters > .3f)
			{
				float measured = bounds.size.y;
				float boneHeight;
				if (npcSettings.preferHumanoidBoneHeight && TryBoneHeight(model, out boneHeight)) measured = boneHeight;
				// Example: a gameplay height of 1.8 and a measured height of 1.2 give a factor of
				// 1.5; the factor is clamped to 0.15..7, and the divisor is at least 0.03.
				float factor = Mathf.Clamp(def.gameplayHeightMeters / Mathf.Max(.03f, measured), .15f, 7f);
				model.transform.localScale *= factor;
			}
			if (!TryBounds(model, out bounds) || bounds.size.y < .03f) throw new System.InvalidOperationException("NPC calibrated bounds unavailable");
			// Centers the model on x and z and puts its lowest point 0.6 below its parent's
			// origin; parking is at the origin with identity rotation, so this world shift is also
			// the local offset stored next.
			model.transform.position += new Vector3(-bounds.center.x, -.6f - bounds.min.y, -bounds.center.z);
			// The calibrated local transform captured here is what AttachNpc and IdleNpc restore
			// on every reuse.
			NpcVisual v = new NpcVisual { id = def.id, model = model, localOffset = model.transform.localPosition, localScale = model.transform.localScale, localRotation = model.transform.localRotation, animationPlans = plans };
			npcNew++;
			model.SetActive(false);
			if (debugEvents)
				Debug.Log("[RA26 NPC] Prepared " + def.id + " calibrated=" + def.calibrateGameplayHeight + " height=" + bounds.size.y.ToString("0.00"), this);
			return v;
		}
		catch (System.Exception error)
		{
			if (model != null) Destroy(model);
			Debug.LogWarning("[RA26 CORE] NPC pool cannot prepare " + def.id + ": " + error.Message, this);
			return null;
		}
	}
	/// <summary>
	/// Restores the calibrated local transform under the NPC root before activating, then restarts
	/// the role animation.
	/// </summary>
	private void AttachNpc(GameObject root, NpcVisual visual)
	{
		Transform t = visual.model.transform;
		t.SetParent(root.transform, false);
		t.localScale = visual.localScale; t.localRotation = visual.localRotation; t.localPosition = visual.localOffset;
		visual.model.SetActive(true);
		StartNpcAnimation(visual);
	}
	/// <summary>
	/// Parks a model under its character id, or destroys it when parking is gone or the id's stack
	/// is full.
	/// </summary>
	private void IdleNpc(NpcVisual v)
	{
		if (v == null || v.model == null) return;
		Stack<NpcVisual> stack;
		if (!npcIdle.TryGetValue(v.id, out stack)) { stack = new Stack<NpcVisual>(); npcIdle[v.id] = stack; }
		// The stack for a new id is registered first, so a destroyed model still leaves an empty
		// entry behind.
		if (parking == null || stack.Count >= Mathf.Max(0, maxIdleEachCharacter)) { Destroy(v.model); return; }
		v.model.SetActive(false);
		v.model.transform.SetParent(parking, false);
		v.model.transform.localScale = v.localScale; v.model.transform.localRotation = v.localRotation; v.model.transform.localPosition = v.localOffset;
		stack.Push(v);
	}
	/// <summary>
	/// Requires the model's central profile to match the character id and name a role clip. It also
	/// requires every Animator with a controller to match the clip's rig type, contain that clip
	/// and have the NpcRole state; any mismatch throws.
	/// </summary>
	private NpcAnimatorPlan[] PrepareNpcAnimation(GameObject model, KosanAdamV094ProjectConfig.CharacterDefinition def)
	{
		KosanAdamV0956Motion motion = model.GetComponentInChildren<KosanAdamV0956Motion>(true);
		KosanAdamV0956Profile profile = motion != null ? motion.profile : null;
		if (profile == null || profile.characterId != def.id || profile.npcRoleClip == null)
			throw new System.InvalidOperationException("NPC role clip not selected in central Profile: " + def.id);
		// RuntimeAnimatorController.animationClips proves the role controller contains this selected clip.
		AnimationClip clip = profile.npcRoleClip;
		Animator[] animators = model.GetComponentsInChildren<Animator>(true);
		List<NpcAnimatorPlan> plans = new List<NpcAnimatorPlan>(animators.Length);
		foreach (Animator animator in animators)
		{
			if (animator == null || animator.runtimeAnimatorController == null) continue;
			// A humanoid clip needs a humanoid Animator and a generic clip a generic one.
			if (animator.isHuman != clip.humanMotion) throw new System.InvalidOperationException("NPC role rig mismatch: " + def.id);
			bool controllerHasExplicitClip = false;
			foreach (AnimationClip owned in animator.runtimeAnimatorController.animationClips)
				if (owned == clip) { controllerHasExplicitClip = true; break; }
			if (!controllerHasExplicitClip || !animator.HasState(0, NpcRoleStateHash))
				throw new System.InvalidOperationException("NpcRole controller / clip not configured: " + def.id);
			NpcAnimatorPlan plan = new NpcAnimatorPlan
			{
				animator = animator,
				speed = Mathf.Clamp(npcWalkSpeed, .2f, 2f),
				mode = "Catalog.NpcRole:" + clip.name
			};
			animator.enabled = true; animator.applyRootMotion = false;
			// CullCompletely stops animation while the renderers are off screen.
			animator.updateMode = AnimatorUpdateMode.Normal; animator.cullingMode = AnimatorCullingMode.CullCompletely;
			plans.Add(plan);
		}
		// A model with no usable Animator is rejected, so every pooled NPC has at least one plan.
		if (plans.Count == 0) throw new System.InvalidOperationException("NPC Animator missing: " + def.id);
		if (Debug.isDebugBuild && npcWalkDiagnostics) Debug.Log("[RA26 NPC] Explicit NPC role " + def.id + ": " + clip.name, this);
		return plans.ToArray();
	}

	/// <summary>
	/// Starts every live Animator in NpcRole from time zero at the planned speed; an Animator
	/// without the state is disabled and logged.
	/// </summary>
	private void StartNpcAnimation(NpcVisual visual)
	{
		if (visual.animationPlans == null) return;
		foreach (NpcAnimatorPlan plan in visual.animationPlans)
		{
			Animator animator = plan.animator;
			if (animator == null || !animator.gameObject.activeInHierarchy) continue;
			animator.enabled = true;
			animator.applyRootMotion = false;
			animator.updateMode = AnimatorUpdateMode.Normal;
			if (!animator.HasState(0, NpcRoleStateHash))
			{
				Debug.LogError("[RA26 NPC] NpcRole state missing: " + visual.id, animator);
				animator.enabled = false;
				continue;
			}
			animator.speed = plan.speed;
			animator.Play(NpcRoleStateHash, 0, 0f);
			if (Debug.isDebugBuild && npcWalkDiagnostics)
				Debug.Log("[RA26 NPC] Role start id=" + visual.id + " motion=" + plan.mode +
					" controller=" + animator.runtimeAnimatorController.name, this);
		}
	}
	/// <summary>
	/// Builds an inactive hazard root for a kind under parking in this scene and adds the motion
	/// and pass components.
	/// </summary>
	private GameObject BuildRoot(int kind)
	{
		GameObject root = kind == 3
			? KosanAdamV0934VisibleObstacleFactory.CreateLow(Vector3.zero)
			: KosanAdamV0934VisibleObstacleFactory.CreateClassic(kind, Vector3.zero);
		if (root == null) return null;
		root.SetActive(false);
		if (root.scene != gameObject.scene) SceneManager.MoveGameObjectToScene(root, gameObject.scene);
		root.transform.SetParent(parking, false);
		root.AddComponent<KosanAdamV0932HazardMotion>();
		root.AddComponent<KosanAdamV08ObstaclePass>();
		rootCreated++;
		return root;
	}
	/// <summary>
	/// Leases a hazard root of kind 0..3 at a world position, building one when the idle stack is
	/// empty. It requires the core to run in the given scene and to own the active skin component.
	/// </summary>
	public static GameObject TakeClassic(int kind, Vector3 at, Scene scene)
	{
		if (!IsRunningIn(scene) || active.parking == null || active.skinSettings == null || !OwnsSkin(active.skinSettings)
			|| !active.skinSettings.isActiveAndEnabled
			|| kind < 0 || kind > 3) return null;
		Stack<GameObject> stack = active.rootIdle[kind];
		GameObject root = null;
		while (stack.Count > 0 && root == null) root = stack.Pop();
		// A miss builds a new root on demand, and the root is counted both as a miss and as
		// created.
		if (root == null) { active.rootMiss++; root = active.BuildRoot(kind); }
		else active.rootReused++;
		if (root == null) return null;
		// Moves the root to the scene's top level with unit scale, so it no longer follows the
		// parking transform.
		root.transform.SetParent(null, false);
		root.transform.SetPositionAndRotation(at, Quaternion.identity);
		root.transform.localScale = Vector3.one;
		// The peak is updated after the lease is added, so it counts this root.
		active.rootLeases.Add(root.GetInstanceID(), kind);
		active.rootPeak = Mathf.Max(active.rootPeak, active.rootLeases.Count);
		root.SetActive(true);
		return root;
	}
	/// <summary>
	/// Deactivates the root and releases any visuals it leases. It returns true only when the root
	/// is a leased hazard root that went back to its idle stack.
	/// </summary>
	public static bool RetireHazard(GameObject root)
	{
		if (root == null || !IsRunningIn(root.scene)) return false;
		root.SetActive(false);
		// Visuals attached to the root are released first, so a skin or NPC is not parked along
		// with it.
		RecycleBeforeDestroy(root);
		int id = root.GetInstanceID();
		int kind;
		if (!active.rootLeases.TryGetValue(id, out kind)) return false;
		active.rootLeases.Remove(id);
		active.rootReturned++;
		Stack<GameObject> stack = active.rootIdle[kind];
		// Past IdlePerVariant the root is counted as discarded and left inactive; it is not
		// destroyed here.
		if (active.parking == null || stack.Count >= IdlePerVariant) { active.rootDiscarded++; return false; }
		root.transform.SetParent(active.parking, false);
		root.transform.localPosition = Vector3.zero;
		root.transform.localRotation = Quaternion.identity;
		root.transform.localScale = Vector3.one;
		stack.Push(root);
		return true;
	}

	/// <summary>
	/// Applies the obstacle skin and, unless turned off by the caller, the optional prop trim to a
	/// newly spawned hazard in this core's scene.
	/// </summary>
	public static void OnHazardSpawned(GameObject hazard, bool applyOptionalTrim = true)
	{
		if (active == null || hazard == null || !IsRunningIn(hazard.scene)) return;
		active.SkinAtBirth(hazard);
		if (applyOptionalTrim && active.detailSettings != null && active.detailSettings.isActiveAndEnabled)
			active.detailSettings.TryDecorateAtBirth(hazard.transform);
	}

	/// <summary>
	/// Swaps a hazard's own mesh renderers for a pooled skin model chosen by the hazard's name, and
	/// records which renderers to turn back on later.
	/// </summary>
	private void SkinAtBirth(GameObject hazard)
	{
		if (skinSettings == null || !skinSettings.enabledSkins || !skinSettings.isActiveAndEnabled) return;
		// The marker child name stops a hazard from being skinned twice.
		if (hazard.transform.Find("KA10_ENVV1_VISUAL") != null) return;
		BoxCollider col = hazard.GetComponent<BoxCollider>();
		// Only hazards with a trigger BoxCollider are skinned.
		if (col == null || !col.isTrigger) return;
		GameObject prefab = PickSkin(hazard.name);
		if (prefab == null) return;
		MeshRenderer[] renderers = hazard.GetComponentsInChildren<MeshRenderer>(true);
		if (renderers.Length == 0) return;
		SkinVisual visual = AcquireSkin(prefab);
		if (visual == null) return;
		visual.model.name = "KA10_ENVV1_VISUAL";
		visual.model.transform.SetParent(hazard.transform, false);
		visual.model.transform.localPosition = Vector3.zero;
		visual.model.transform.localRotation = Quaternion.identity;
		visual.model.transform.localScale = Vector3.one;
		visual.model.SetActive(true);
		visual.restoreRenderers = renderers;
		visual.restoreCount = 0;
		foreach (MeshRenderer r in renderers)
		{
			if (r == null || !r.enabled) continue;
			// Compacts the renderers that were enabled into the front of the same array. Those are
			// the only ones hidden, so RecycleBeforeDestroy re-enables exactly these.
			renderers[visual.restoreCount++] = r;
			r.enabled = false;
		}
		skinLeases[hazard.GetInstanceID()] = visual;
	}
	/// <summary>
	/// Matches tokens in the upper-cased name; the exclusion tokens are tested first, so they win
	/// over any skin token that appears in the same name.
	/// </summary>
	private GameObject PickSkin(string source)
	{
		string n = source.ToUpperInvariant();
		if (n.Contains("SIMIT") || n.Contains("KESTANE") || n.Contains("TRAM") ||
			n.Contains("YAYA") || n.Contains("GATE") || n.Contains("UNDERPASS") || n.Contains("PEDESTRIAN")) return null;
		if (n.Contains("V0934_ALCAK") || n.Contains("V092F_BARRIER")) return skinSettings.lowJumpBarrier;
		if (n.Contains("V0934_YOL_CALISMASI")) return skinSettings.highConstructionBarrier;
		if (n.Contains("V0934_YUK_KASALARI")) return skinSettings.cargoCrates;
		if (n.Contains("V0934_BUYUK_COP")) return skinSettings.largeStreetBin;
		return null;
	}
	/// <summary>
	/// Pops idle skins of this prefab until a live one appears, and instantiates a new one when
	/// none is left.
	/// </summary>
	private SkinVisual AcquireSkin(GameObject prefab)
	{
		Stack<SkinVisual> stack;
		if (skinIdle.TryGetValue(prefab, out stack))
			while (stack.Count > 0) { SkinVisual v = stack.Pop(); if (v != null && v.model != null) { skinReused++; return v; } }
		return BuildSkin(prefab);
	}
	/// <summary>
	/// Instantiates a skin under parking with its colliders off and rigidbodies made kinematic with
	/// no collision detection, so it adds visuals only.
	/// </summary>
	private SkinVisual BuildSkin(GameObject prefab)
	{
		if (prefab == null || parking == null) return null;
		GameObject model = null;
		try
		{
			model = Object.Instantiate(prefab, parking, false);
			foreach (Collider c in model.GetComponentsInChildren<Collider>(true)) c.enabled = false;
			foreach (Rigidbody rb in model.GetComponentsInChildren<Rigidbody>(true)) { rb.isKinematic = true; rb.detectCollisions = false; }
			model.SetActive(false); skinNew++;
			return new SkinVisual { prefab = prefab, model = model };
		}
		catch (System.Exception error) { if (model != null) Destroy(model); Debug.LogWarning("[RA26 CORE] Obstacle skin cannot be prepared: " + error.Message, this); return null; }
	}
	/// <summary>
	/// Parks a skin under its prefab, or destroys it when parking is gone or the prefab's stack is
	/// full.
	/// </summary>
	private void IdleSkin(SkinVisual v)
	{
		if (v == null || v.model == null) return;
		Stack<SkinVisual> stack;
		if (!skinIdle.TryGetValue(v.prefab, out stack)) { stack = new Stack<SkinVisual>(); skinIdle[v.prefab] = stack; }
		if (parking == null || stack.Count >= Mathf.Max(0, maxIdleEachObstacleSkin)) { Destroy(v.model); return; }
		v.model.SetActive(false);
		v.model.transform.SetParent(parking, false);
		v.model.transform.localPosition = Vector3.zero;
		v.model.transform.localScale = Vector3.one;
		v.model.transform.localRotation = Quaternion.identity;
		stack.Push(v);
	}
	/// <summary>
	/// Releases every lease held for this root: one root may carry an ordinary visual, an NPC and a
	/// skin at once, and each map is checked separately.
	/// </summary>
	public static void RecycleBeforeDestroy(GameObject root)
	{
		if (active == null || root == null || !IsRunningIn(root.scene)) return;
		int id = root.GetInstanceID();
		OrdinaryVisual ordinary;
		if (active.ordinaryVisualLeases.TryGetValue(id, out ordinary))
		{
			active.ordinaryVisualLeases.Remove(id);
			active.ReturnOrdinaryPedestrianVisual(ordinary);
			active.ordinaryVisualReturned++;
		}
		NpcVisual npc;
		if (active.npcLeases.TryGetValue(id, out npc)) { active.npcLeases.Remove(id); active.IdleNpc(npc); active.npcReturned++; }
		SkinVisual skin;
		if (active.skinLeases.TryGetValue(id, out skin))
		{
			active.skinLeases.Remove(id);
			// The hidden hazard renderers are re-enabled before the skin is parked, so the hazard
			// looks as it did before skinning.
			if (skin.restoreRenderers != null)
				for (int i = 0; i < skin.restoreCount; i++) if (skin.restoreRenderers[i] != null) skin.restoreRenderers[i].enabled = true;
			skin.restoreRenderers = null; skin.restoreCount = 0;
			active.IdleSkin(skin); active.skinReturned++;
		}
	}
	/// <summary>
	/// Unions the world bounds of every renderer, inactive children included; false means the
	/// object has no renderer.
	/// </summary>
	private static bool TryBounds(GameObject go, out Bounds b)
	{
		b = default(Bounds); bool any = false;
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) { if (r == null) continue; if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds); }
		return any;
	}
	/// <summary>
	/// Measures humanoid height from the head bone down to the lower of the two feet, using the
	/// first humanoid Animator that gives a usable value.
	/// </summary>
	private static bool TryBoneHeight(GameObject go, out float height)
	{
		height = 0f;
		foreach (Animator animator in go.GetComponentsInChildren<Animator>(true))
		{
			if (animator == null || animator.avatar == null || !animator.isHuman) continue;
			try
			{
				Transform head = animator.GetBoneTransform(HumanBodyBones.Head);
				// Toe bones are tried first and foot bones are used only where a toe is missing;
				// one foot is enough.
				Transform leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftToes);
				Transform rightFoot = animator.GetBoneTransform(HumanBodyBones.RightToes);
				if (leftFoot == null) leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
				if (rightFoot == null) rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
				if (head == null || (leftFoot == null && rightFoot == null)) continue;
				float foot = float.PositiveInfinity;
				if (leftFoot != null) foot = Mathf.Min(foot, leftFoot.position.y);
				if (rightFoot != null) foot = Mathf.Min(foot, rightFoot.position.y);
				float value = Mathf.Abs(head.position.y - foot);
				// Values under 3 cm, NaN or infinity are rejected, and the next Animator is tried.
				if (value >= .03f && !float.IsNaN(value) && !float.IsInfinity(value)) { height = value; return true; }
			}
			catch (UnityException) { continue; }
		}
		return false;
	}
}
