// Stand-in for the Unity engine: UnityEngine.RuntimeAnimatorController, AnimatorOverrideController, AnimationClip, Avatar, HumanBodyBones, Animation (plain data).
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

// A controller is a list of base-layer states with their clips, and parameters; assets ship as JSON under Resources/ with the m_ field names below.
namespace UnityEngine
{
    public enum HumanBodyBones { Hips = 0, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6, Head = 10, LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20 }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; } = AnimatorControllerParameterType.Float;
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    // A ScriptableObject here (in Unity a plain asset) so that Resources.Load can ship one as JSON:
    // { "m_Length": 0.8, "m_Loop": true, "m_HumanMotion": false }; its name is the file name.
    public class AnimationClip : ScriptableObject
    {
        [SerializeField] float m_Length = 1f;
        [SerializeField] bool m_Loop = false;
        [SerializeField] bool m_HumanMotion = false;
        public float length => m_Length;
        public bool isLooping => m_Loop;
        public bool humanMotion => m_HumanMotion;
    }

    // No avatars are built here (no rigs): an Animator's avatar stays null.
    public class Avatar : Object
    {
        Avatar() { }
        public bool isValid => false;
        public bool isHuman => false;
    }

    // The base layer's states (short names, or "Base Layer.X"), each with its clip at the same index, and the parameters.
    // JSON: { "m_States": ["Run", "Hit"], "m_Motions": ["KosanAdam/Clips/Run", "KosanAdam/Clips/Hit"],
    //         "m_AnimatorParameters": [{ "name": "Jump", "type": "Trigger" }] }
    public class RuntimeAnimatorController : ScriptableObject
    {
        [SerializeField] string[] m_States = new string[0];
        [SerializeField] AnimationClip[] m_Motions = new AnimationClip[0];
        [SerializeField] AnimatorControllerParameter[] m_AnimatorParameters = new AnimatorControllerParameter[0];

        public virtual AnimationClip[] animationClips
        {
            get { var clips = new List<AnimationClip>(); foreach (AnimationClip c in m_Motions) if (c != null) clips.Add(c); return clips.ToArray(); }
        }

        internal virtual int StateCount => m_States?.Length ?? 0;
        internal virtual string StateName(int i) { string s = m_States[i] ?? ""; int dot = s.LastIndexOf('.'); return dot >= 0 ? s.Substring(dot + 1) : s; }
        internal virtual AnimationClip StateMotion(int i) => m_Motions != null && i < m_Motions.Length ? m_Motions[i] : null;
        internal virtual AnimatorControllerParameter[] Parameters => m_AnimatorParameters ?? new AnimatorControllerParameter[0];
        // The state whose full path ("Base Layer.X") or short name hashes to the given value, or -1.
        internal int FindState(int hash)
        {
            for (int i = 0; i < StateCount; i++)
                if (Animator.StringToHash("Base Layer." + StateName(i)) == hash || Animator.StringToHash(StateName(i)) == hash) return i;
            return -1;
        }
    }

    // The base controller's states and parameters with some clips swapped. JSON: { "m_Controller": "path",
    //   "m_OriginalClips": ["path", ...], "m_OverrideClips": ["path", ...] } (pairs by index).
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] AnimationClip[] m_OriginalClips = new AnimationClip[0];
        [SerializeField] AnimationClip[] m_OverrideClips = new AnimationClip[0];

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { m_Controller = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set => m_Controller = value; }
        public AnimationClip this[AnimationClip original]
        {
            get { int i = Array.IndexOf(m_OriginalClips, original); return i >= 0 && i < m_OverrideClips.Length ? m_OverrideClips[i] : null; }
            set
            {
                int i = Array.IndexOf(m_OriginalClips, original);
                if (i < 0) { i = m_OriginalClips.Length; Array.Resize(ref m_OriginalClips, i + 1); m_OriginalClips[i] = original; }
                if (m_OverrideClips.Length < m_OriginalClips.Length) Array.Resize(ref m_OverrideClips, m_OriginalClips.Length);
                m_OverrideClips[i] = value;
            }
        }

        AnimationClip Swap(AnimationClip c) { AnimationClip o = c != null ? this[c] : null; return o != null ? o : c; }
        public override AnimationClip[] animationClips
        {
            get
            {
                if (m_Controller == null) return new AnimationClip[0];
                AnimationClip[] clips = m_Controller.animationClips;
                for (int i = 0; i < clips.Length; i++) clips[i] = Swap(clips[i]);
                return clips;
            }
        }
        internal override int StateCount => m_Controller != null ? m_Controller.StateCount : 0;
        internal override string StateName(int i) => m_Controller.StateName(i);
        internal override AnimationClip StateMotion(int i) => Swap(m_Controller.StateMotion(i));
        internal override AnimatorControllerParameter[] Parameters => m_Controller != null ? m_Controller.Parameters : new AnimatorControllerParameter[0];
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;
        public AnimationClip clip => m_Clip;
    }

    // The legacy animation component: present only so scripts can look for it.
    public sealed class Animation : Behaviour { }
}
