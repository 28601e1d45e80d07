// Stand-in for the Unity engine: UnityEngine.Component, Behaviour and MonoBehaviour (lifecycle messages, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;
        internal void Attach(GameObject go) { owner = go; }
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => owner.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);

        // Called once the component sits on its object; behaviours wake here when the object is active.
        internal virtual void Added() { if (owner.activeInHierarchy && !Clone.building) Activated(); }
        internal virtual void Activated() { }
        internal virtual void Deactivated() { }
        internal virtual void DestroyedWithObject() { destroyed = true; }
        internal override void OnDestroyImmediate()
        {
            // Destroying a Transform returns silently in this stub, whereas Unity logs an error
            // that destroying the transform component is not permitted.
            if (destroyed || this is Transform) return;
            if (owner.activeInHierarchy) Deactivated();
            DestroyedWithObject();
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && !destroyed) { if (value) Activated(); else Deactivated(); }
            }
        }
        public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnableCalled, started;
        internal readonly int executionOrder;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public MonoBehaviour()
        {
            var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(GetType(), typeof(DefaultExecutionOrder), true);
            executionOrder = order?.order ?? 0;
        }

        internal override void Activated()
        {
            if (!awoken) { awoken = true; Engine.AddBehaviour(this); Messages.Send(this, "Awake"); if (destroyed || !gameObject.activeInHierarchy) return; }
            if (enabled && !onEnableCalled)
            {
                onEnableCalled = true;
                Messages.Send(this, "OnEnable");
                if (!started) Engine.pendingStart.Add(this);
            }
        }
        internal override void Deactivated()
        {
            if (!gameObject.activeInHierarchy || destroyed) StopAllCoroutines();
            if (!onEnableCalled) return;
            onEnableCalled = false;
            Messages.Send(this, "OnDisable");
        }
        internal override void DestroyedWithObject()
        {
            if (destroyed) return;
            StopAllCoroutines();
            Engine.CancelInvokes(this, null);
            if (awoken) Messages.Send(this, "OnDestroy");
            destroyed = true;
            Engine.RemoveBehaviour(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            Engine.StartCoroutine(c);
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines.ToArray()) if (c.root == routine) c.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);
        public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);
        public static void print(object message) => Debug.Log(message);
    }
}
