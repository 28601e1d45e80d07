/*
 * Test-scene controls that draw a box of buttons, one per fixed state name, and restart the chosen
 * state from its first frame on every assigned Animator; Start plays Idle first.
 */
using UnityEngine;
using UnityEngine.InputSystem.UI;

public sealed class KosanAdamV0942gPreviewControls : MonoBehaviour
{
    public Animator[] animators;
    void Start() { PlayState("Idle"); }

    static readonly string[] States = {"Idle","Run","Sprint","JumpStart","JumpLoop","JumpLand","Slide","Death"};

    void PlayState(string s)
    {
        // Stored before the null check, so the label names the last clicked state even when no
        // animators are assigned.
        selected=s;
        if(animators==null) return;
        foreach(var a in animators)
        {
            if(a==null) continue;
            a.applyRootMotion=false; a.cullingMode=AnimatorCullingMode.AlwaysAnimate; a.enabled=true;
            // The "Base Layer." prefix gives the full-path hash that HasState checks on layer 0; a
            // missing state is logged instead of played.
            int h=Animator.StringToHash("Base Layer."+s);
            if(a.HasState(0,h)) a.Play(h,0,0); else Debug.LogError("[V0942G] Controller state missing: "+s);
        }
    }

    string selected="Idle";
    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(12,12,430,210),GUI.skin.box);
        GUILayout.Label("V0942g • TELDAVIO + IXBETIA AYRI RIG TESTI");
        GUILayout.Label("Aktif klip: "+selected+" | Sadece test sahnesi");
        for(int i=0;i<States.Length;i++)
        {
            // Rows hold four buttons, opened at i%4==0 and closed at i%4==3; the eight states fill
            // exactly two rows.
            if(i%4==0) GUILayout.BeginHorizontal();
            if(GUILayout.Button(States[i],GUILayout.Height(35))) PlayState(States[i]);
            if(i%4==3) GUILayout.EndHorizontal();
        }
        GUILayout.Label("Bas/kol/bacak normalse Game sahnesine donup 3'u uygula.");
        GUILayout.Label("Bozulma varsa 3'u CALISTIRMA, ekran goruntusu paylas.");
        GUILayout.EndArea();
    }
}
