/*
 * Eases Time.timeScale down to a target and back over a real-time window measured by
 * GameManager.Rc4Clock, and scales fixedDeltaTime in step so physics keeps the same number of
 * steps per scaled second. Begin starts a jump slowdown from config, while BeginSlideG1 starts a
 * slide slowdown and marks it as slide-owned so that EndSlideG1 can cut it short. Update advances
 * the curve each frame. It stops without touching timeScale when the game stops running or when
 * timeScale has drifted more than .12 from the value it last set. Restore and OnDisable put the
 * saved fixedDeltaTime back, and also the saved scale if nothing else has taken it over.
 */
using UnityEngine;

/// <summary>Local real-time slow-motion controller. It only changes timeScale and fixedDeltaTime.</summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV094CinematicTime : MonoBehaviour
{
    public KosanAdamV094ProjectConfig config;
    public GameManager manager;
    private bool active;
    private float startedAt, duration, previousFixedDelta, appliedScale, targetScale;
    private float previousScale = 1f;
    private bool ka10SlideOwner;

    // KOSAN ADAM KA10 G1
    public bool BeginSlideG1(float realSeconds, float scale) {
        // Refuses if a slowdown is already running or timeScale is under .85, so it never stacks
        // on top of another slowdown.
        if (gameObject.scene.name != "Game_istiklal3d" || manager == null || !manager.IsRunning || active || Time.timeScale < .85f) return false;
        previousScale = Time.timeScale; previousFixedDelta = Time.fixedDeltaTime; appliedScale = previousScale;
        // Min keeps this from ever speeding time up. For example, scale .5 at timeScale 1 gives
        // .5, and scale .1 is clamped up to .25.
        targetScale = Mathf.Min(previousScale, Mathf.Clamp(scale, .25f, .75f));
        duration = Mathf.Clamp(realSeconds, .65f, 1.40f); startedAt = GameManager.Rc4Clock; active = true; ka10SlideOwner = true;
        Debug.Log("[KA10 G1] slide slow motion", this); return true;
    }
    /// <summary>
    /// Only ends a run that BeginSlideG1 started. The ownership flag is cleared even when nothing
    /// is restored.
    /// </summary>
    public void EndSlideG1() { if (ka10SlideOwner && active && manager != null && manager.IsRunning) Restore(); ka10SlideOwner = false; }

    private static float Ease(float x){ x = Mathf.Clamp01(x); return x*x*(3f - 2f*x); }
    /// <summary>
    /// Returns a slowdown weight from 0 to 1. It eases in over the first 19% of the window, holds
    /// at 1 until 77%, then eases out over the last 23%. For example, p=.095 gives Ease(.5)=.5.
    /// </summary>
    private static float SlowAmount(float p)
    {
        if(p <= 0f || p >= 1f) return 0f;
        if(p < .19f) return Ease(p / .19f);
        if(p < .77f) return 1f;
        return 1f - Ease((p - .77f) / .23f);
    }

    public void Begin()
    {
        if(GameManager.Rc4Paused) return;
        if(config == null || !config.enableJumpCinematic || manager == null || !manager.IsRunning || active) return;
        ka10SlideOwner = false;
        // The .01 floor keeps the divide by previousScale in Update finite.
        previousScale = Mathf.Max(.01f, Time.timeScale);
        previousFixedDelta = Time.fixedDeltaTime;
        appliedScale = previousScale;
        targetScale = Mathf.Min(previousScale, Mathf.Clamp(config.cinematicTimeScale, .15f, 1f));
        duration = Mathf.Max(.35f, config.jumpRealSeconds);
        startedAt = GameManager.Rc4Clock;
        active = true;
        Debug.Log("[V0942O] SLOWMO BEGIN duration=" + duration.ToString("F2") + " targetScale=" + targetScale.ToString("F2"), this);
    }

    void Update()
    {
        if(GameManager.Rc4Paused) return;
        if(!active) return;
        if(manager == null || !manager.IsRunning) { Time.fixedDeltaTime = previousFixedDelta; active = false; return; }
        // Another script changed timeScale, so this yields. It restores fixedDeltaTime but leaves
        // timeScale to that script.
        if(Mathf.Abs(Time.timeScale - appliedScale) > .12f) { Time.fixedDeltaTime = previousFixedDelta; active = false; Debug.LogWarning("[V0942O] SLOWMO yielded to external time-scale owner", this); return; }
        float p = Mathf.Clamp01((GameManager.Rc4Clock - startedAt) / duration);
        if(p >= 1f) { Restore(); return; }
        // Ease in and out.
        float target = Mathf.Lerp(previousScale, targetScale, SlowAmount(p));
        Time.timeScale = target;
        // Example: previousFixedDelta .02, previousScale 1 and target .5 give .01. The step is
        // never below .002.
        Time.fixedDeltaTime = Mathf.Max(.002f, previousFixedDelta * target / previousScale);
        appliedScale = target;
    }

    private void Restore()
    {
        if(!active) return;
        active = false;
        if(Mathf.Abs(Time.timeScale - appliedScale) <= .12f) Time.timeScale = previousScale;
        Time.fixedDeltaTime = previousFixedDelta;
        Debug.Log("[V0942O] SLOWMO END", this);
    }

    /// <summary>
    /// If the game has stopped running, only fixedDeltaTime is put back and timeScale is left as it
    /// is.
    /// </summary>
    void OnDisable() {
        if(!active) return;
        if(manager != null && manager.IsRunning) { Restore(); return; }
        Time.fixedDeltaTime = previousFixedDelta;
        active = false;
    }
}
