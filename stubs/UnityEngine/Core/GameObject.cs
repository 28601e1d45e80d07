// Stand-in for the Unity engine: UnityEngine.GameObject (components, activation, tags, layers, scene, Find, CreatePrimitive).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        bool active = true;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Transform t = rect ? new RectTransform() : new Transform();
            t.Attach(this);
            this.components.Add(t);
            Engine.liveObjects.Add(this);
            MoveToScene(Engine.activeScene);
            foreach (Type type in components) if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any string is accepted as a tag, and null becomes "Untagged"; Unity gives an error for a
        /// tag that is not defined in the project.
        /// </summary>
        public string tag { get => tagName; set => tagName = value ?? "Untagged"; }
        /// <summary>
        /// Any int is stored, while Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }
        public Scene scene => new Scene(transform.root.gameObject.sceneData);
        /// <summary>
        /// The stub only compares strings, so an undefined tag gives false, while Unity logs an
        /// error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => tagName == tag;

        public void SetActive(bool value)
        {
            if (value == active || destroyed) return;
            bool before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy) Engine.ActivationChanged(this, !before);
        }

        internal void MoveToScene(SceneData data)
        {
            if (sceneData == data) return;
            sceneData?.roots.Remove(this);
            sceneData = data;
            if (data != null && transform.parent == null) data.roots.Add(this);
        }

        // A UI component on an object with a plain Transform: Unity swaps it for a RectTransform that keeps the
        // hierarchy (parent, sibling index, children) and the local pose. The old Transform counts as destroyed.
        internal RectTransform UseRectTransform()
        {
            if (transform is RectTransform done) return done;
            Transform old = transform, parent = old.parent;
            int index = old.GetSiblingIndex();
            var rect = new RectTransform();
            rect.Attach(this);
            rect.localPosition = old.localPosition; rect.localRotation = old.localRotation; rect.localScale = old.localScale;
            bool was = Clone.building;
            Clone.building = true;
            try
            {
                components[0] = rect;
                if (parent != null)
                {
                    rect.SetParent(parent, false);
                    parent.children.Remove(old);
                    rect.SetSiblingIndex(index);
                }
                foreach (Transform child in old.children.ToArray()) child.SetParent(rect, false);
            }
            finally { Clone.building = was; }
            old.destroyed = true;
            return rect;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (need != null && GetComponent(need) == null && !need.IsAbstract) AddComponent(need);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            { Debug.LogWarning("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!"); return null; }
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            c.Added();
            return c;
        }

        public T GetComponent<T>() { foreach (Component c in components) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var list = new List<T>(); foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t); return list.ToArray(); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var list = new List<T>(); Collect(list, includeInactive); return list.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); Collect(results, includeInactive); }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t);
            foreach (Transform child in transform.children) child.gameObject.Collect(list, includeInactive);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) { T found = t.gameObject.GetComponent<T>(); if (found != null) return found; }
            return default;
        }

        internal override void OnDestroyImmediate()
        {
            if (destroyed) return;
            if (activeInHierarchy) Engine.ActivationChanged(this, false);
            foreach (Transform child in new List<Transform>(transform.children)) child.gameObject.OnDestroyImmediate();
            for (int i = components.Count - 1; i >= 0; i--) components[i].DestroyedWithObject();
            Transform parent = transform.parent;
            if (parent != null) parent.children.Remove(transform);
            sceneData?.roots.Remove(this);
            Engine.liveObjects.Remove(this);
            destroyed = true;
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in parts.Length == 2 ? Engine.AllRoots() : Engine.AllActive())
            {
                if (go.name != parts[0] || !go.activeInHierarchy) continue;
                if (parts.Length == 1) return go;
                Transform t = go.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        /// <summary>
        /// A tag that matches nothing gives null or an empty array here even if it is not defined,
        /// while Unity throws for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { foreach (GameObject go in Engine.AllActive()) if (go.tagName == tag) return go; return null; }
        public static GameObject[] FindGameObjectsWithTag(string tag) { var list = new List<GameObject>(); foreach (GameObject go in Engine.AllActive()) if (go.tagName == tag) list.Add(go); return list.ToArray(); }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            // Every type other than Sphere gets a BoxCollider here, while Unity gives Capsule and
            // Cylinder a CapsuleCollider and Plane and Quad a MeshCollider.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
