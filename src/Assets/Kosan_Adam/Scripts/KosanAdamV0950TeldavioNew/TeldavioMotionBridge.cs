/*
 * Drives an Animator on this object or its children by cross-fading layer 0 into named states, and
 * checks that each state exists before playing it. After an Underpass play, a coroutine switches
 * back to Run after a delay. Any public play call stops that pending return, and so does disabling
 * the component. Every successful play turns root motion off.
 */
using System.Collections;
using UnityEngine;

namespace KosanAdamV0950TeldavioNew
{
    // Exact Teldavio state bridge. It does not synthesize poses and does not modify the supplied scene.
    [DisallowMultipleComponent]
    public sealed class TeldavioMotionBridge : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField, Min(0f)] private float fadeSeconds = 0.12f;
        [SerializeField, Min(0.1f)] private float defaultUnderpassSeconds = 0.8f;

        /// <summary>
        /// Handle of the pending Underpass-to-Run coroutine. It is null when no return is waiting.
        /// </summary>
        private Coroutine returnRoutine;

        /// <summary>
        /// Resolves the animator lazily and includes inactive children, so calls made before Awake
        /// still find one.
        /// </summary>
        public Animator VisualAnimator
        {
            get
            {
                if (!animator)
                    animator = GetComponentInChildren<Animator>(true);
                return animator;
            }
        }

        private void Awake()
        {
            if (!animator)
                animator = GetComponentInChildren<Animator>(true);
        }

        private void OnDisable()
        {
            CancelReturn();
        }

        private void CancelReturn()
        {
            if (returnRoutine != null)
            {
                StopCoroutine(returnRoutine);
                returnRoutine = null;
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the animator, its controller, or the state on
        /// layer 0 is missing. When both forms exist, the "Base Layer." qualified hash is used
        /// before the bare name.
        /// </summary>
        private bool PlayState(string state, bool cancelPrevious = true)
        {
            Animator a = VisualAnimator;

            if (!a || !a.runtimeAnimatorController)
            {
                Debug.LogWarning("[KA Teldavio] Animator / Controller missing.", this);
                return false;
            }

            int full = Animator.StringToHash("Base Layer." + state);
            int plain = Animator.StringToHash(state);

            if (!a.HasState(0, full) && !a.HasState(0, plain))
            {
                Debug.LogWarning("[KA Teldavio] Missing state: " + state, this);
                return false;
            }

            if (cancelPrevious)
                CancelReturn();

            a.applyRootMotion = false;
            // The fade lasts fadeSeconds in fixed time, and the target state starts at normalized
            // time 0.
            a.CrossFadeInFixedTime(a.HasState(0, full) ? full : plain, fadeSeconds, 0, 0f);
            return true;
        }

        public bool PlayIdle() => PlayState("Idle");
        public bool PlayRun() => PlayState("Run");
        public bool PlayWalk() => PlayState("Walk");
        public bool PlayJump() => PlayState("RunningJump");
        public bool PlayStandingJump() => PlayState("Jump");
        public bool PlayHit() => PlayState("Hit");
        public bool PlayKnockDown() => PlayState("KnockDown");

        public bool PlayUnderpass() => PlayUnderpass(defaultUnderpassSeconds);

        public bool PlayUnderpass(float durationSeconds)
        {
            bool ok = PlayState("Underpass");

            // No coroutine is started while the object is inactive, so Underpass then stays until
            // another call. The duration is clamped to at least 0.1 seconds, so a value of 0 waits
            // 0.1.
            if (ok && gameObject.activeInHierarchy)
                returnRoutine = StartCoroutine(ReturnToRun(Mathf.Max(0.1f, durationSeconds)));

            return ok;
        }

        private IEnumerator ReturnToRun(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            // Cleared before PlayRun so that PlayRun's cancel step finds no handle to stop.
            returnRoutine = null;
            PlayRun();
        }
    }
}
