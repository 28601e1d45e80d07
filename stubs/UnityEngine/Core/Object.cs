// Stand-in for the Unity engine: UnityEngine.Object (names, instance ids, null once destroyed, Instantiate, Destroy, Find*).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public class Object
    {
        static int nextId;
        readonly int instanceId = --nextId;
        string objectName = "";
        internal bool destroyed;
        internal bool destroyPending;

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => instanceId;

        internal static bool IsAlive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => IsAlive(o);
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null && (object)b == null) return true;
            if ((object)b == null) return !IsAlive(a);
            if ((object)a == null) return !IsAlive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        internal virtual void OnDestroyImmediate() { destroyed = true; }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            if (t > 0f) { Engine.DestroyLater(obj, t); return; }
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            Engine.pendingDestroy.Add(obj);
        }
        public static void DestroyImmediate(Object obj) { if (IsAlive(obj)) obj.OnDestroyImmediate(); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.MoveToScene(Engine.dontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone.Copy(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone.Copy(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Clone.Copy(original, parent, instantiateInWorldSpace, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone.Copy(original, null, false, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone.Copy(original, parent, false, (position, rotation));

        public static T FindFirstObjectByType<T>() where T : Object { foreach (T o in Engine.FindAll<T>(false)) return o; return null; }
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object { foreach (T o in Engine.FindAll<T>(inactive == FindObjectsInactive.Include)) return o; return null; }
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindFirstObjectByType<T>(inactive);
        /// <summary>
        /// The sortMode argument is ignored in both overloads, so the array comes in whatever order
        /// Engine.FindAll yields. Unity sorts it by instance ID when FindObjectsSortMode.InstanceID
        /// is passed.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => new List<T>(Engine.FindAll<T>(false)).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => new List<T>(Engine.FindAll<T>(inactive == FindObjectsInactive.Include)).ToArray();
    }
}
