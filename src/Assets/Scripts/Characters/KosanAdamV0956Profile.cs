/// <summary>
/// Holds per-character animation settings as an asset. These are a nine-slot clip array whose order
/// matches names (slot 6 is read as Hit), an optional menu clip that enables the MenuRole state,
/// and height, speed and contact offsets.
/// </summary>
public sealed class KosanAdamV0956Profile : UnityEngine.ScriptableObject
{
    public string characterId;
    public string displayName;
    public bool previewAllReviewed;
    public bool slidePoseReviewed;
    public int menuMotionIndex;
    public bool useV0957MenuAndCardSlots;
    public UnityEngine.AnimationClip menuRoleClip;
    public UnityEngine.AnimationClip npcRoleClip;
    public UnityEngine.AnimationClip[] clips=new UnityEngine.AnimationClip[9];
    public string[] names=new string[]{"Idle","Run","Walk","Jump","RunningJump","Underpass","Hit","KnockDown","Dance"};
    public float measuredSourceHeight=1.72f;
    public float targetVisualHeight=1.72f;
    public float underpassSpeed=1f;
    public float standContactOffset=.015f;
    public float slideContactOffset=.015f;
    public int menuOverrideSlot=-1;
    public int cardOverrideSlot=-1;
}
