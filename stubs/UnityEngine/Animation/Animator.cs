// Stand-in for the Unity engine: UnityEngine.Animator (plain: keeps parameters and the state it was told to play; no bones move).
using System;
using System.Collections.Generic;
using System.Text;

// It knows a controller's states only if a controller is set; time advances the state's normalized time and cross-fades.
namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_ShortName;
        internal float m_NormalizedTime, m_Length;
        internal bool m_Loop;
        public int fullPathHash => m_FullPath;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public bool loop => m_Loop;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_ShortName; }
    }

    public class Animator : Behaviour
    {
        static readonly List<Animator> all = new List<Animator>();
        public Animator() { all.Add(this); }

        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] Avatar m_Avatar;
        float m_Speed = 1f;

        // Runtime state: the current state (index into the controller), its elapsed seconds, a cross-fade in progress,
        // a Play/CrossFade request taken up at the next update (as Unity does), and the parameters by hash.
        [NonSerialized] RuntimeAnimatorController boundTo;
        [NonSerialized] bool bound;
        [NonSerialized] int state = -1, next = -1;
        [NonSerialized] float elapsed, nextElapsed, fadeElapsed, fadeDuration;
        [NonSerialized] Request pending;
        [NonSerialized] Dictionary<int, object> values = new Dictionary<int, object>();
        sealed class Request { public int state; public float time; public bool normalized, fade; public float duration; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; bound = false; if (isActiveAndEnabled) Bind(); }
        }
        public Avatar avatar { get => m_Avatar; set => m_Avatar = value; }
        public bool isHuman => m_Avatar != null && m_Avatar.isHuman;
        public bool isInitialized => bound && m_Controller != null;
        public float speed { get => m_Speed; set => m_Speed = value; }
        /// <summary>
        /// The stub stores applyRootMotion and cullingMode but never reads them, so the object is
        /// never moved by root motion and the animator is never culled, unlike in Unity.
        /// </summary>
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; } = AnimatorUpdateMode.Normal;
        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;

        // Animator.StringToHash: CRC-32 of the UTF-8 text, as a signed int.
        static uint[] crcTable;
        public static int StringToHash(string name)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint i = 0; i < 256; i++) { uint c = i; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[i] = c; }
                crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? "")) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return unchecked((int)(crc ^ 0xFFFFFFFFu));
        }

        // Starting up (on enable, a new controller, Rebind): the first state at time 0, parameters at their defaults.
        void Bind()
        {
            bound = true; boundTo = m_Controller;
            pending = null; next = -1; elapsed = nextElapsed = fadeElapsed = fadeDuration = 0f;
            values.Clear();
            state = m_Controller != null && m_Controller.StateCount > 0 ? 0 : -1;
            if (m_Controller == null) return;
            foreach (AnimatorControllerParameter p in m_Controller.Parameters)
                values[p.nameHash] = p.type == AnimatorControllerParameterType.Float ? p.defaultFloat : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : (object)p.defaultBool;
        }
        internal override void Activated() { if (enabled && (!bound || boundTo != m_Controller)) Bind(); }
        internal override void Deactivated() { bound = false; }
        internal override void DestroyedWithObject() { all.Remove(this); base.DestroyedWithObject(); }
        public void Rebind() => Bind();

        // Parameters: a controller's declared ones only, as in Unity; without a controller they are kept as set.
        void SetParameter(int hash, string label, object value)
        {
            if (m_Controller != null && Array.Find(m_Controller.Parameters, p => p.nameHash == hash) == null)
            { Debug.LogWarning("Parameter '" + label + "' does not exist."); return; }
            values[hash] = value;
        }
        public void SetBool(string name, bool value) => SetParameter(StringToHash(name), name, value);
        public void SetBool(int id, bool value) => SetParameter(id, "Hash " + id, value);
        /// <summary>
        /// Triggers are only stored as true and nothing here reads them to start a transition, so
        /// one stays set until ResetTrigger; in Unity a transition that fires on a trigger also
        /// clears it.
        /// </summary>
        public void SetTrigger(string name) => SetParameter(StringToHash(name), name, true);
        public void SetTrigger(int id) => SetParameter(id, "Hash " + id, true);
        public void ResetTrigger(string name) => SetParameter(StringToHash(name), name, false);
        public void ResetTrigger(int id) => SetParameter(id, "Hash " + id, false);

        // No rigs here, so no bones.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;

        /// <summary>
        /// Only the base layer counts here: any layerIndex other than 0 gives false, while Unity
        /// looks the state up on whichever layer the index names.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => layerIndex == 0 && m_Controller != null && m_Controller.FindState(stateID) >= 0;

        int Resolve(int hash, int layer, string caller)
        {
            if (m_Controller == null) { Debug.LogWarning("Animator is not playing an AnimatorController"); return -1; }
            int found = layer <= 0 ? m_Controller.FindState(hash) : -1;
            if (found < 0) Debug.LogWarning(caller + ": State could not be found");
            return found;
        }
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int s = Resolve(stateNameHash, layer, "Animator.GotoState");
            if (s >= 0) pending = new Request { state = s, time = normalizedTime, normalized = true };
        }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
            => CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration, layer, fixedTimeOffset, normalizedTransitionTime);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            int s = Resolve(stateHashName, layer, "Animator.GotoState");
            if (s >= 0) pending = new Request { state = s, time = fixedTimeOffset, fade = fixedTransitionDuration > 0f, duration = fixedTransitionDuration };
        }

        public bool IsInTransition(int layerIndex) => layerIndex == 0 && next >= 0;

        float Length(int s) { AnimationClip c = s >= 0 ? m_Controller?.StateMotion(s) : null; return c != null && c.length > 0f ? c.length : 1f; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex != 0 || m_Controller == null || state < 0 || state >= m_Controller.StateCount) return default;
            string shortName = m_Controller.StateName(state);
            AnimationClip clip = m_Controller.StateMotion(state);
            return new AnimatorStateInfo
            {
                m_FullPath = StringToHash("Base Layer." + shortName), m_ShortName = StringToHash(shortName),
                m_Length = Length(state), m_NormalizedTime = elapsed / Length(state), m_Loop = clip != null && clip.isLooping
            };
        }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = layerIndex == 0 && m_Controller != null && state >= 0 ? m_Controller.StateMotion(state) : null;
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { m_Clip = clip, m_Weight = next >= 0 ? 1f - fadeElapsed / fadeDuration : 1f } };
        }

        // One animation step: a waiting request starts, then time moves on by deltaTime x speed.
        public void Update(float deltaTime)
        {
            if (!bound || boundTo != m_Controller) Bind();
            if (m_Controller == null || state >= m_Controller.StateCount) { state = -1; return; }
            if (pending != null)
            {
                Request r = pending; pending = null;
                float start = r.normalized ? (float.IsNegativeInfinity(r.time) ? (r.state == state ? elapsed : 0f) : r.time * Length(r.state)) : r.time;
                if (r.fade)
                {
                    if (next >= 0) { state = next; elapsed = nextElapsed; }
                    next = r.state; nextElapsed = start; fadeElapsed = 0f; fadeDuration = r.duration;
                }
                else { state = r.state; elapsed = start; next = -1; }
            }
            float step = deltaTime * m_Speed;
            elapsed += step;
            if (next >= 0)
            {
                nextElapsed += step; fadeElapsed += step;
                if (fadeElapsed >= fadeDuration) { state = next; elapsed = nextElapsed; next = -1; }
            }
        }

        // Each frame, after the scripts' Update: every enabled animator on an active object.
        internal static void UpdateAll(float deltaTime)
        {
            foreach (Animator a in all.ToArray())
            {
                if (a.destroyed || a.gameObject == null) { all.Remove(a); continue; }
                // AnimatePhysics takes the ordinary frame deltaTime here, like Normal, while Unity
                // steps such animators in the physics loop.
                if (a.isActiveAndEnabled) a.Update(a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : deltaTime);
            }
        }

        internal object Parameter(int hash) => values.TryGetValue(hash, out object v) ? v : null;

        // For the console: the state playing, and the one it is fading to.
        internal string CurrentStateName
        {
            get
            {
                if (m_Controller == null || state < 0 || state >= m_Controller.StateCount) return "(none)";
                return m_Controller.StateName(state) + (next >= 0 && next < m_Controller.StateCount ? " -> " + m_Controller.StateName(next) : "");
            }
        }
    }
}
