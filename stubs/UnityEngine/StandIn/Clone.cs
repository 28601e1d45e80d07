// Stand-in for the Unity engine: Object.Instantiate. Clones the hierarchy, copies each component's serialized fields
// (public or [SerializeField], by value; the engine's own components whole) and re-points references inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Clone
    {
        internal static bool building;
        static readonly Assembly engine = typeof(Object).Assembly;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Copy(Object original, Transform parent, bool worldSpace, (Vector3 position, Quaternion rotation)? pose)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) Engine.liveObjects.Add(so);
                return copy;
            }
            bool was = building;
            building = true;
            GameObject root;
            try
            {
                root = Tree(source, map);
                root.name = source.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, worldSpace);
                if (pose is var (p, r)) { root.transform.position = p; root.transform.rotation = r; }
                foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
                    if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            }
            finally { building = was; }
            if (!was && root.activeInHierarchy) Engine.ActivationChanged(root, true);
            return map[original];
        }

        static GameObject Tree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            map[source] = go;
            map[source.transform] = go.transform;
            go.tag = source.tag; go.layer = source.layer;
            if (!source.activeSelf) go.SetActive(false);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                Tree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
            if (from is Transform t)
            {
                var d = (Transform)to;
                d.localPosition = t.localPosition; d.localRotation = t.localRotation; d.localScale = t.localScale;
                if (t is RectTransform rs && d is RectTransform rd) { rd.anchorMin = rs.anchorMin; rd.anchorMax = rs.anchorMax; rd.anchoredPosition = rs.anchoredPosition; rd.sizeDelta = rs.sizeDelta; rd.pivot = rs.pivot; }
                return;
            }
            for (Type type = from.GetType(); type != null && type != typeof(Object) && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && type != typeof(ScriptableObject) && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(Fields))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || !(type.Assembly == engine || f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType, type.Assembly == engine)) continue;
                    f.SetValue(to, Value(f.GetValue(from), map, type.Assembly == engine));
                }
        }

        static bool Serializable(Type t, bool engineOwned)
        {
            if (engineOwned || t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == engine) return true;
            // Nested arrays and lists pass this check and get copied here, unlike Unity, whose
            // serializer skips nested containers.
            if (t.IsArray) return Serializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], false);
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType;
        }

        static object Value(object v, Dictionary<Object, Object> map, bool engineOwned)
        {
            switch (v)
            {
                // Null stays null in the copy, unlike Unity, whose serializer gives empty strings,
                // arrays and lists and new serializable-class instances.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                    {
                        Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) copy.SetValue(Value(a.GetValue(i), map, engineOwned), i);
                        return copy;
                    }
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    {
                        var copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object item in list) copy.Add(Value(item, map, engineOwned));
                        return copy;
                    }
            }
            Type type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || engineOwned || type.Assembly == engine) return v;
            // Plain class values are copied here with no depth limit, unlike Unity's serializer,
            // which stops at ten levels of nesting.
            object clone = Activator.CreateInstance(type, true);
            CopyFields(v, clone, map);
            return clone;
        }
    }
}
