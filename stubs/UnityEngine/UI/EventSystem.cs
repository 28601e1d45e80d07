// Stand-in for the Unity engine: UnityEngine.EventSystems.UIBehaviour, EventSystem and BaseInputModule (the members the game's scripts use).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Base of the UI components. Those that lay out or draw need a RectTransform: adding one to an object
    // with a plain Transform swaps it for a RectTransform, as Unity does.
    public abstract class UIBehaviour : MonoBehaviour
    {
        internal virtual bool NeedsRectTransform => true;
        internal override void Added() { if (NeedsRectTransform) gameObject.UseRectTransform(); base.Added(); }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    // current: the first enabled event system that is still enabled (Unity keeps them in enable order).
    public class EventSystem : UIBehaviour
    {
        internal static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
        GameObject selected;

        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[0] : null;
        public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }

        internal override bool NeedsRectTransform => false;
        internal override void Activated() { base.Activated(); if (isActiveAndEnabled && !enabledSystems.Contains(this)) enabledSystems.Add(this); }
        internal override void Deactivated() { base.Deactivated(); enabledSystems.Remove(this); }
        internal override void DestroyedWithObject() { enabledSystems.Remove(this); base.DestroyedWithObject(); }
    }

    // Unity sends pointer events only through an enabled input module beside the event system.
    public abstract class BaseInputModule : UIBehaviour
    {
        internal override bool NeedsRectTransform => false;
    }
}

namespace UnityEngine.InputSystem.UI
{
    // Plain: the player's `click` and `set` commands stand in for the pointer events it would send.
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule { }
}
