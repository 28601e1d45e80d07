/*
 * At start, copies values from the assigned config onto the slide time of the player reached
 * through this object's GameManager and onto the jump orbit fields of the main camera's focus
 * component. A null config changes nothing, and a missing camera or focus component stops only the
 * camera part.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV094RuntimeSettings : MonoBehaviour
{
    public KosanAdamV094ProjectConfig config;

    void Start()
    {
        if(config==null)return;
        var gm=GetComponent<GameManager>();
        var player=gm!=null&&gm.player!=null?gm.player.GetComponent<PlayerController>():null;
        if(player!=null)player.slideSeconds=config.slideMaxSeconds;
        var cam=Camera.main; if(cam==null)return;
        var focus=cam.GetComponent<KosanAdamV0933CameraFocus>();
        if(focus==null)return;
        focus.enableOccasionalJumpOrbit=config.enableJumpCinematic;
        focus.everyNthJump=config.everyNthJump;
        focus.jumpOrbitYaw=config.jumpOrbitYaw;
        focus.jumpOrbitSeconds=config.jumpRealSeconds;
    }
}
