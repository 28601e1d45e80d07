/*
 * Sends cross-fades by state name to an Animator on this object or a child, without checking that
 * the state exists. Dance and Underpass each schedule a coroutine that later enters Idle or Run.
 * Another play call or disabling the component stops that coroutine. When the animator or its
 * controller is missing, a warning is logged and the call does nothing.
 */
using System.Collections;
using UnityEngine;

namespace KA_Ixbetia_Final5
{
    // Final5'in gerçek Idle/Run/Jump/HitChest/Dance/Underpass state'lerini kullanır.
    // Yalnız görsele play çağrıları verir; hareket/collision kodu oyun scriptlerinde kalır.
    [DisallowMultipleComponent]
    public sealed class KosanAdamV0950Final5Motion : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField, Min(.05f)] private float fadeTime = .10f;
        [SerializeField, Min(.1f)] private float defaultUnderpassSeconds = .8f;
        [SerializeField, Min(.1f)] private float danceDurationSeconds = 3f;

        /// <summary>
        /// Pending return coroutine from Dance or Underpass. It is null when none is waiting.
        /// </summary>
        private Coroutine timedReturn;
        private const int Layer = 0;

        public Animator VisualAnimator { get { EnsureAnimator(); return animator; } }

        private void Awake() { EnsureAnimator(); }
        private void OnDisable() { CancelReturn(); }

        private void EnsureAnimator()
        {
            if (!animator) animator = GetComponentInChildren<Animator>(true);
        }

        private void CancelReturn()
        {
            if (timedReturn != null)
            {
                StopCoroutine(timedReturn);
                timedReturn = null;
            }
        }

        /// <summary>
        /// The delayed return passes cancel as false and has already cleared the handle itself. If
        /// the animator or controller is missing, the call is skipped and the caller gets no
        /// result.
        /// </summary>
        private void Enter(string state, bool cancel = true)
        {
            EnsureAnimator();

            if (!animator || animator.runtimeAnimatorController == null)
            {
                Debug.LogWarning("[Tuğba] Animator/controller eksik", this);
                return;
            }

            if (cancel) CancelReturn();
            animator.applyRootMotion = false;
            // The state is passed by name, so a name missing from layer 0 is not caught here.
            animator.CrossFadeInFixedTime(state, fadeTime, Layer, 0f);
        }

        public void PlayIdle() { Enter("Idle"); }
        public void PlayRun() { Enter("Run"); }
        public void PlayJump() { Enter("Jump"); }
        public void PlayHit() { Enter("HitChest"); }

        public void PlayDance()
        {
            Enter("Dance");
            // An inactive object gets no timed return, so Dance stays until another play call.
            if (gameObject.activeInHierarchy)
                timedReturn = StartCoroutine(ReturnAfter(danceDurationSeconds, "Idle"));
        }

        public void PlayUnderpass() { PlayUnderpass(defaultUnderpassSeconds); }

        public void PlayUnderpass(float durationSeconds)
        {
            Enter("Underpass");
            if (gameObject.activeInHierarchy)
                timedReturn = StartCoroutine(ReturnAfter(Mathf.Max(.1f, durationSeconds), "Run"));
        }

        private IEnumerator ReturnAfter(float seconds, string state)
        {
            yield return new WaitForSeconds(seconds);
            // Cleared before Enter so that no stale handle is left behind.
            timedReturn = null;
            Enter(state, false);
        }
    }
}
