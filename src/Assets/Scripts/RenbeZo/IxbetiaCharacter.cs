/*
 * Drives a character's Animator by cross-fading into named states, and a demo component maps keys
 * and on-screen buttons to those states. IxbetiaDemoController sends Idle and Run requests through
 * SwitchState and jump requests through Jump, and both forward to IxbetiaCharacter.Play. A jump
 * also lifts the optional pivot along a sine arc in Update. When the arc ends, it restores the
 * pivot and cross-fades back to whichever of Run or Idle was active before. The pivot's local
 * position is captured when a jump starts and written back whenever a jump is cut short by a state
 * switch or by disabling the component.
 */
using UnityEngine;

namespace RenbeZo
{
    /// <summary>
    /// Runtime animation/component contract for the IXBETIA character asset pack.
    /// It exposes only animator-backed Idle/Run/Jump states and does not touch gameplay physics.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class IxbetiaCharacter : MonoBehaviour
    {
        /// <summary>
        /// Optional; when left empty, CharacterAnimator fills it lazily from the children,
        /// including inactive ones.
        /// </summary>
        [SerializeField] private Animator animator;

        public Animator CharacterAnimator
        {
            get
            {
                // The search runs only while the field is null, so a found Animator is cached; if
                // none exists, every access searches again.
                if (animator == null) animator = GetComponentInChildren<Animator>(true);
                return animator;
            }
        }

        public bool HasValidHumanoid
        {
            get
            {
                var a = CharacterAnimator;
                // Needs an avatar that Unity reports as both valid and humanoid; any missing link
                // yields false instead of throwing.
                return a != null && a.avatar != null && a.avatar.isValid && a.avatar.isHuman;
            }
        }

        public void PlayIdle() { Play("Idle"); }
        public void PlayRun() { Play("Run"); }
        public void PlayJump() { Play("Jump"); }

        public void Play(string state, float blendSeconds = 0.10f)
        {
            var a = CharacterAnimator;
            // Quietly does nothing when there is no Animator, no controller or an empty state
            // name, so callers need not check.
            if (a == null || a.runtimeAnimatorController == null || string.IsNullOrEmpty(state)) return;
            // A negative blend is clamped to an instant switch; the state plays on layer 0 from
            // normalized time 0.
            a.CrossFadeInFixedTime(state, Mathf.Max(0f, blendSeconds), 0, 0f);
        }

        public void SetAnimationSpeed(float speed)
        {
            var a = CharacterAnimator;
            // Negative speeds are clamped to 0, which freezes playback instead of reversing it.
            if (a != null) a.speed = Mathf.Max(0f, speed);
        }
    }

    /// <summary>
    /// Editor/demo input only. No gameplay movement, collider, lane, obstacle, score or scene flow logic.
    /// </summary>
    public sealed class IxbetiaDemoController : MonoBehaviour
    {
        public IxbetiaCharacter character;
        /// <summary>Optional root that the demo rotates and lifts for jumps.</summary>
        public Transform pivot;
        public float jumpHeight = 0.60f;
        public float jumpDuration = 0.82f;
        /// <summary>
        /// Jump state is shared by Update, SwitchState, Jump and OnDisable; initial is the pivot's
        /// local position when the jump started.
        /// </summary>
        private bool jumping;
        private float elapsed;
        private Vector3 initial;
        /// <summary>
        /// returnState is the state resumed after landing; activeState is the last requested state,
        /// which Jump reads to choose it.
        /// </summary>
        private string returnState = "Idle";
        private string activeState = "Idle";

        private void Update()
        {
            bool idle = false, run = false, jump = false, left = false, right = false;
            // With no keyboard present, every flag stays false and only the GUI buttons act.
            var k = UnityEngine.InputSystem.Keyboard.current;
            if (k != null)
            {
                idle |= k.digit1Key.wasPressedThisFrame;
                run |= k.digit2Key.wasPressedThisFrame;
                jump |= k.digit3Key.wasPressedThisFrame || k.spaceKey.wasPressedThisFrame;
                // Rotation keys use isPressed, so they turn continuously while held, unlike the
                // one-shot state keys.
                left |= k.qKey.isPressed;
                right |= k.eKey.isPressed;
            }
            if (idle) SwitchState("Idle");
            if (run) SwitchState("Run");
            if (jump) Jump();
            if (pivot != null)
            {
                // Turns at 90 degrees per second around world up, whatever the frame rate.
                if (left) pivot.Rotate(Vector3.up, 90f * Time.deltaTime, Space.World);
                if (right) pivot.Rotate(Vector3.up, -90f * Time.deltaTime, Space.World);
            }

            if (jumping && pivot != null)
            {
                elapsed += Time.deltaTime;
                // The duration is floored at 0.1 s to avoid dividing by zero. For example, with
                // jumpDuration 0.82 and elapsed 0.41, t is 0.5, sin(π·0.5) is 1, and the pivot
                // sits the full 0.6 jumpHeight above initial.
                float t = Mathf.Clamp01(elapsed / Mathf.Max(0.1f, jumpDuration));
                pivot.localPosition = initial + Vector3.up * (Mathf.Sin(Mathf.PI * t) * jumpHeight);
                if (t >= 1f)
                {
                    jumping = false;
                    // Snaps exactly to the start, because a float sine at t = 1 can leave a tiny
                    // offset.
                    pivot.localPosition = initial;
                    activeState = returnState;
                    if (character != null) character.Play(returnState, 0.10f);
                }
            }
        }

        private void SwitchState(string name)
        {
            // Cancelling a jump mid-air drops the pivot back to its captured start before the new
            // state plays.
            if (jumping && pivot != null) pivot.localPosition = initial;
            jumping = false; activeState = name;
            if (character != null) character.Play(name, 0.10f);
        }

        public void Jump()
        {
            // Without a pivot, neither the jump nor its animation happens, and a jump already in
            // progress cannot be restarted.
            if (jumping || pivot == null) return;
            // Anything other than Run resumes as Idle after landing.
            returnState = activeState == "Run" ? "Run" : "Idle";
            initial = pivot.localPosition;
            elapsed = 0f; jumping = true; activeState = "Jump";
            if (character != null) character.PlayJump();
        }

        private void OnDisable()
        {
            // Disabling mid-jump would otherwise leave the pivot hanging in the air.
            if (jumping && pivot != null) pivot.localPosition = initial;
            jumping = false;
        }

        private void OnGUI()
        {
            float w = Mathf.Min(550f, Screen.width - 16f);
            // The panel is skipped on screens narrower than 326 pixels, because w = width − 16
            // then drops below 310.
            if (w < 310f) return;
            GUI.Box(new Rect(8, 8, w, 140), "IXBETIA CHARACTER - STANDALONE DEMO");
            GUI.Label(new Rect(18, 34, w - 30, 22), "Humanoid: " + (character != null && character.HasValidHumanoid ? "VALID" : "NOT READY"));
            if (GUI.Button(new Rect(18, 62, 100, 28), "1 - Idle")) SwitchState("Idle");
            if (GUI.Button(new Rect(126, 62, 100, 28), "2 - Run")) SwitchState("Run");
            if (GUI.Button(new Rect(234, 62, 130, 28), "3 - Jump")) Jump();
            GUI.Label(new Rect(18, 100, w - 30, 20), "Q / E = rotate. Jump height is demo-only; no physics / Slide / Hit.");
        }
    }
}
