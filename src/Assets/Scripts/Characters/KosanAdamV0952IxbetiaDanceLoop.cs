/*
 * While the menu shows (game stopped, play button active), it checks a child Animator every 0.25 s
 * of real time. It crossfades to Dance on entering the menu, or when the animator has left Dance
 * and is not in a transition. Leaving the menu clears wasMenu, so the next entry crossfades at
 * once.
 */
using UnityEngine;

[DisallowMultipleComponent]
[DefaultExecutionOrder(1880)]
public sealed class KosanAdamV0952IxbetiaDanceLoop : MonoBehaviour
{
    Animator actor;
    GameManager manager;
    bool wasMenu;
    float nextCheck;

    void Awake() { actor = GetComponentInChildren<Animator>(true); }
    void OnEnable() { wasMenu = false; nextCheck = 0f; }
    void LateUpdate()
    {
        // The scene is searched every frame until a GameManager is found.
        if (!manager) manager = FindFirstObjectByType<GameManager>();
        if (!actor || !manager) return;
        bool menu = !manager.IsRunning && manager.playButton && manager.playButton.activeInHierarchy;
        if (!menu) { wasMenu = false; return; }
        if (Time.unscaledTime < nextCheck) return;
        nextCheck = Time.unscaledTime + 0.25f;
        AnimatorStateInfo info = actor.GetCurrentAnimatorStateInfo(0);
        if (!wasMenu || (!info.IsName("Dance") && !actor.IsInTransition(0)))
        {
            actor.applyRootMotion = false;
            actor.CrossFadeInFixedTime("Dance", 0.12f, 0, 0f);
        }
        wasMenu = true;
    }
}
