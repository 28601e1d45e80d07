/*
 * Reshapes the settings card under the named child path: on first success it hides the character
 * heading and choices, then on each screen size change it resizes the card and re-anchors its
 * children. Lookups repeat each LateUpdate until the card exists.
 */
using UnityEngine;

[DefaultExecutionOrder(2100), DisallowMultipleComponent]
public sealed class KosanAdamV0950bSettingsCompact : MonoBehaviour
{
    Transform settingsRoot;
    RectTransform card;
    bool initialized;
    int lastWidth=-1,lastHeight=-1;
    /// <summary>
    /// Initialization stays pending, retrying every frame, until the card is found; the heading and
    /// choices are hidden only once.
    /// </summary>
    void LateUpdate(){if(!initialized){settingsRoot=transform.Find("V0941_Settings/SafeArea");Transform full=settingsRoot?settingsRoot.Find("SettingsFullScreen/SettingsCard"):null;card=full?full.GetComponent<RectTransform>():null;if(card==null)return;Transform h=card.Find("CharactersHeading"),choices=card.Find("CharacterChoices");if(h)h.gameObject.SetActive(false);if(choices)choices.gameObject.SetActive(false);initialized=true;Debug.Log("[V0950B] Settings simplified: music+effects only; character selection remains on home screen");}
        // Layout runs only when the screen size changes. The safe-area size is floored at 100.
        // Example: a 1200x700 landscape safe area gives a card of min(1020, 924)=924 by min(800,
        // 588)=588.
        if(lastWidth==Screen.width && lastHeight==Screen.height)return;bool landscape=Screen.width>Screen.height;RectTransform sr=settingsRoot?settingsRoot.GetComponent<RectTransform>():null;if(sr==null)return;float rw=Mathf.Max(100f,sr.rect.width),rh=Mathf.Max(100f,sr.rect.height);KosanAdamV0941UI.Place(card,.5f,.5f,Mathf.Min(landscape?1020f:850f,rw*(landscape?.77f:.92f)),Mathf.Min(landscape?800f:780f,rh*(landscape?.84f:.62f)));
 // Normalized relative layout: no fixed pixel overlaps.
 Adjust("Title",.10f,.81f,.90f,.96f);Adjust("MusicLabel",.085f,.64f,.72f,.74f);Adjust("MusicPercent",.73f,.64f,.92f,.74f);Adjust("MusicSlider",.11f,.52f,.89f,.61f);Adjust("FXLabel",.085f,.38f,.72f,.48f);Adjust("FXPercent",.73f,.38f,.92f,.48f);Adjust("EffectsSlider",.11f,.265f,.89f,.355f);RectTransform done=card.Find("Done")?.GetComponent<RectTransform>();if(done)KosanAdamV0941UI.Place(done,.5f,.115f,Mathf.Min(630f,card.sizeDelta.x*.76f),Mathf.Min(105f,card.sizeDelta.y*.15f));
        // Size is recorded only after a completed layout, so a missing safe-area RectTransform
        // means a retry next frame.
        lastWidth=Screen.width;lastHeight=Screen.height;}
    /// <summary>
    /// Anchors are fractions of the card with zero offsets, so each child stretches with the card;
    /// a missing child is skipped.
    /// </summary>
    void Adjust(string name,float x0,float y0,float x1,float y1){RectTransform r=card.Find(name)?.GetComponent<RectTransform>();if(r)KosanAdamV0941UI.Anchors(r,new Vector2(x0,y0),new Vector2(x1,y1),Vector2.zero,Vector2.zero);}
}
