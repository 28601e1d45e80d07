/*
 * Stores one character's motion setup as an asset: identifying strings, arrays of names and
 * animation clips, and tuning values for slide pose and visual height.
 */
using UnityEngine;

public sealed class KosanAdamV0953MotionMapping:ScriptableObject
{
    public string characterId,displayName;
    public string[] names;
    public AnimationClip[] clips;
    public bool underpassPoseReviewed;
    public float slidePlaybackSpeed;
    public float slideGroundOffset;
    public float maxVisualYOffset;
    public float targetHeadToFootMeters;
}
