/*
 * Tracks energy earned by passing obstacles during a run and spends a full bar on a timed turbo
 * whose strength grows with each use. ResetForMenu and BeginRun zero all counters and hide or show
 * the HUD. RunFrame reads the keyboard or a queued mobile request, starts a turbo when energy is
 * full, and ticks the timer down. KosanAdamV08ObstaclePass components report passed obstacles
 * through RegisterPassedObstacle. TargetSpeedMultiplier turns the current state into a speed
 * factor, and the KA10 methods fill energy or lengthen a single turbo.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// KosanAdam V0.8 energy + Turbo
/// - 3 engel geçilince +1 enerji.
/// - 5 enerjide W / yukarı ok ile 1.6x Turbo, 10 saniye, enerji 0.
/// </summary>
public sealed class KosanAdamV08EnergySystem : MonoBehaviour
{
    [Header("9:16 HUD (existing V0.8 scene references)")]
    public GameObject hudRoot;
    public Image[] energyCells;
    public TMP_Text energyLabel;
    public TMP_Text boostLabel;
    public int Energy { get; private set; }
    public int ObstaclesTowardEnergy { get; private set; }
    public int PassedObstacles { get; private set; }
    public float BoostRemaining { get; private set; }
    public int BoostLevel { get; private set; }
    public bool IsBoosting => BoostRemaining > 0f;

    public float CurrentBoostFactor
    {
        get
        {
            // The factor is the base multiplier (manager.boostMultiplier, or 1.6 without a
            // manager, floored at 1) plus boostStepPerLevel for each level above 1. With base 1.6,
            // level 3 and step 0.2, the factor is 2.0.
            float baseBoost = manager != null ? manager.boostMultiplier : 1.6f;
            return Mathf.Max(1f, baseBoost) + Mathf.Max(0, BoostLevel - 1) * boostStepPerLevel;
        }
    }

    public float TargetSpeedMultiplier
    {
        // Outside a turbo this is just the normal multiplier, for example 1.3. During a level-3
        // turbo it is 1.3 × 2.0 = 2.6.
        get { return Mathf.Max(1f, normalSpeedMultiplier) * (IsBoosting ? CurrentBoostFactor : 1f); }
    }

    [Header("Run Speed")]
    [Min(1f)] public float normalSpeedMultiplier = 1.3f;
    [Min(0.1f)] public float boostDuration = 10f;

    [Header("Energy Rules")]
    [Min(1)] public int obstaclesPerEnergy = 3;
    [Min(1)] public int energyCapacity = 5;

    [Header("V0.8.2 - Cumulative Turbo")]
    [Range(1, 8)] public int maxBoostLevel = 4;
    [Range(0f, 1f)] public float boostStepPerLevel = 0.2f;

    private static readonly Color Charged = new Color(1.00f, 0.72f, 0.17f, 1f);
    private static readonly Color Empty = new Color(0.24f, 0.35f, 0.43f, 0.90f);
    private GameManager manager;
    private bool sessionActive;
    private bool mobileBoostRequested;
    /// <summary>
    /// Holds a duration multiplier for the next turbo only; it is reset to 1 when that turbo
    /// starts.
    /// </summary>
    private float ka10NextDurationMultiplier = 1f;
    /// <summary>
    /// Marks the running turbo as already lengthened, so it can be extended at most once.
    /// </summary>
    private bool ka10ExtendedCurrentBoost;
    public void KA10_FillEnergy(bool autoStartTurbo)
    {
        if (!sessionActive)
            return;
        Energy = Mathf.Max(1, energyCapacity);
        ObstaclesTowardEnergy = 0;
        // The request is only queued; the turbo actually starts on the next RunFrame.
        if (autoStartTurbo && !IsBoosting)
            mobileBoostRequested = true;
        RefreshHud();
    }

    public bool KA10_GrantOneUseDurationMultiplier(float multiplier)
    {
        if (!sessionActive)
            return false;
        // After clamping, values of 1 or less are rejected, so only real extensions return true.
        multiplier = Mathf.Clamp(multiplier, 1f, 5f);
        if (multiplier <= 1f)
            return false;
        if (IsBoosting)
        {
            if (ka10ExtendedCurrentBoost)
                return false;
            float current = Mathf.Max(0.1f, boostDuration);
            // Adds the extra time, but caps the result at duration × multiplier. With duration 10,
            // multiplier 2 and 4 seconds left, the result is min(20, 14) = 14.
            BoostRemaining = Mathf.Min(current * multiplier, BoostRemaining + current * (multiplier - 1f));
            ka10ExtendedCurrentBoost = true;
        }
        else
        {
            // Repeated grants before a turbo keep the largest pending multiplier; they do not
            // stack.
            ka10NextDurationMultiplier = Mathf.Max(ka10NextDurationMultiplier, multiplier);
        }
        RefreshHud();
        return true;
    }

    public void ResetForMenu(GameManager gameManager)
    {
        manager = gameManager;
        sessionActive = false;
        mobileBoostRequested = false;
        ka10NextDurationMultiplier = 1f;
        ka10ExtendedCurrentBoost = false;
        Energy = 0;
        ObstaclesTowardEnergy = 0;
        PassedObstacles = 0;
        BoostRemaining = 0f;
        BoostLevel = 0;
        if (hudRoot != null)
            hudRoot.SetActive(false);
        RefreshHud();
    }

    public void BeginRun(GameManager gameManager)
    {
        manager = gameManager;
        sessionActive = true;
        mobileBoostRequested = false;
        ka10NextDurationMultiplier = 1f;
        ka10ExtendedCurrentBoost = false;
        Energy = 0;
        ObstaclesTowardEnergy = 0;
        PassedObstacles = 0;
        BoostRemaining = 0f;
        BoostLevel = 0;
        if (hudRoot != null)
            hudRoot.SetActive(true);
        RefreshHud();
    }

    public void RequestBoost()
    {
        if (!sessionActive)
            return;
        mobileBoostRequested = true;
    }

    public void RunFrame(float deltaTime)
    {
        if (!sessionActive)
            return;
        bool keyboardBoost = Keyboard.current != null && (Keyboard.current.wKey.wasPressedThisFrame || Keyboard.current.upArrowKey.wasPressedThisFrame);
        bool boostRequested = mobileBoostRequested || keyboardBoost;
        // The request is cleared every frame, so a press made without full energy is dropped, not
        // held until energy fills.
        mobileBoostRequested = false;
        if (boostRequested && !IsBoosting && Energy >= Mathf.Max(1, energyCapacity))
        {
            Energy = 0;
            ObstaclesTowardEnergy = 0;
            // Levels build up across turbos within a run, capped at maxBoostLevel; only BeginRun
            // or ResetForMenu bring them back to 0.
            BoostLevel = Mathf.Min(Mathf.Max(1, maxBoostLevel), BoostLevel + 1);
            BoostRemaining = Mathf.Max(0.1f, boostDuration) * ka10NextDurationMultiplier;
            // A turbo started with a pending multiplier already counts as extended, which blocks
            // another extension.
            ka10ExtendedCurrentBoost = ka10NextDurationMultiplier > 1f;
            ka10NextDurationMultiplier = 1f;
        }
        if (BoostRemaining > 0f)
            BoostRemaining = Mathf.Max(0f, BoostRemaining - Mathf.Max(0f, deltaTime));
        RefreshHud();
    }

    public void RegisterPassedObstacle()
    {
        if (!sessionActive || manager == null || !manager.IsRunning)
            return;
        PassedObstacles++;
        // While energy is full, obstacles still raise PassedObstacles but add no progress toward
        // energy.
        if (Energy < Mathf.Max(1, energyCapacity))
        {
            ObstaclesTowardEnergy++;
            // With 3 obstacles per energy, every third counted obstacle adds one energy and the
            // progress restarts at 0.
            if (ObstaclesTowardEnergy >= Mathf.Max(1, obstaclesPerEnergy))
            {
                ObstaclesTowardEnergy = 0;
                Energy = Mathf.Min(Mathf.Max(1, energyCapacity), Energy + 1);
            }
        }
        RefreshHud();
    }

    private void RefreshHud()
    {
        int capacity = Mathf.Max(1, energyCapacity);
        if (energyCells != null)
        {
            for (int i = 0; i < energyCells.Length; i++)
            {
                if (energyCells[i] != null)
                    energyCells[i].color = i < Energy ? Charged : Empty;
            }
        }
        if (energyLabel != null)
            energyLabel.text = "ENERJI " + Energy + "/" + capacity + "  |  ENGEL " + ObstaclesTowardEnergy + "/" + Mathf.Max(1, obstaclesPerEnergy);
        if (boostLabel != null)
        {
            if (IsBoosting)
                boostLabel.text = "TURBO S" + BoostLevel + "   x" + CurrentBoostFactor.ToString("0.0") + "   " + BoostRemaining.ToString("0.0") + " sn";
            else if (Energy >= capacity)
                boostLabel.text = "TURBO S" + Mathf.Min(Mathf.Max(1, maxBoostLevel), BoostLevel + 1) + " HAZIR - W / YUKARI";
            else if (BoostLevel > 0)
                boostLabel.text = "SON TURBO S" + BoostLevel + "  |  3 engel = +1 enerji";
            else
                boostLabel.text = "3 engel = +1 enerji";
        }
    }
}

/// <summary>
/// Reports its obstacle once, when it is more than 1.5 units behind the player. Initialize clears
/// the counted flag so the component can be used again.
/// </summary>
public sealed class KosanAdamV08ObstaclePass : MonoBehaviour
{
    private KosanAdamV08EnergySystem energy;
    private Transform player;
    private bool counted;

    public void Initialize(KosanAdamV08EnergySystem system, Transform target)
    {
        energy = system;
        player = target;
        counted = false;
    }

    private void LateUpdate()
    {
        if (counted || energy == null || player == null)
            return;
        if (transform.position.z < player.position.z - 1.5f)
        {
            // Set before reporting, so later frames never count the same obstacle twice.
            counted = true;
            energy.RegisterPassedObstacle();
        }
    }
}
