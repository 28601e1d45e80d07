/*
 * Switches a child Animator between Idle, Jump and Run from the GameManager running flag and the
 * PlayerController grounded and sliding flags. It sends a crossfade only when the wanted state
 * changes, and only if the controller has that state. While any reference is missing, it retries
 * the lookup at most once per unscaled second. During Run it checks the state five times per
 * second and restarts Run from time zero when its clip has played past one cycle without looping.
 * Root motion is forced off on every resolve and every frame.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV0950IxbetiaAnimatorBridge : MonoBehaviour
{
    Animator avatar;
    GameManager game;
    PlayerController controller;
    /// <summary>
    /// The state last requested. An empty value differs from every wanted state, so after OnEnable
    /// the next LateUpdate always issues a crossfade.
    /// </summary>
    string lastState = "";
    float lastCheck;
    float loopCheck;
    static readonly int RunState = Animator.StringToHash("Base Layer.Run");

    void Awake()
    {
        Resolve();
    }

    void OnEnable()
    {
        lastState = "";
        Resolve();
    }

    void Resolve()
    {
        if (avatar == null)
            avatar = GetComponentInChildren<Animator>(true);
        if (controller == null)
            controller = GetComponentInParent<PlayerController>();
        if (game == null && controller != null)
            game = FindFirstObjectByType<GameManager>();
        if (avatar != null)
            avatar.applyRootMotion = false;
    }

    void LateUpdate()
    {
        if (avatar == null || controller == null || game == null)
        {
            // Throttles retries to one Resolve per unscaled second while references stay missing.
            if (Time.unscaledTime > lastCheck + 1f)
            {
                lastCheck = Time.unscaledTime;
                Resolve();
            }
            return;
        }
        if (!avatar.enabled || !avatar.gameObject.activeInHierarchy)
            return;
        // Stopped gives Idle. Running in the air without sliding gives Jump. Running on the
        // ground, or sliding, gives Run.
        string wanted = !game.IsRunning ? "Idle" : (!controller.IsGrounded && !controller.IsSliding ? "Jump" : "Run");
        if (lastState != wanted)
        {
            // lastState is updated even when the state is absent, so a missing state is not looked
            // up again every frame.
            if (avatar.HasState(0, Animator.StringToHash("Base Layer." + wanted)))
                avatar.CrossFadeInFixedTime(wanted, wanted == "Jump" ? 0.06f : 0.10f, 0);
            lastState = wanted;
        }
        if (wanted == "Run" && Time.unscaledTime > loopCheck + 0.2f)
        {
            loopCheck = Time.unscaledTime;
            AnimatorStateInfo current = avatar.GetCurrentAnimatorStateInfo(0);
            // normalizedTime above 1.01 means Run has passed one full cycle. The isLooping test on
            // the clip then decides whether to restart it.
            if (current.fullPathHash == RunState && current.normalizedTime > 1.01f)
            {
                AnimatorClipInfo[] clips = avatar.GetCurrentAnimatorClipInfo(0);
                if (clips.Length > 0 && clips[0].clip != null && !clips[0].clip.isLooping)
                {
                    avatar.Play(RunState, 0, 0f);
                    Debug.LogWarning("[V0950B] Fallback Run restart: Importer loopTime still disabled. Run V0.9.5.0b Install.");
                }
            }
        }
        avatar.applyRootMotion = false;
    }
}
