// Stand-in for the Unity engine: how the engine calls a script's message methods (Awake, Update, OnTriggerEnter, ...)
// by name, private ones included, and logs what a script throws without stopping the frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly && m == null; t = t.BaseType)
                foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name && candidate.GetParameters().Length <= 1) { m = candidate; if (candidate.GetParameters().Length == 0) break; }
            return cache[(type, name)] = m;
        }

        public static bool Has(Object b, string name) => Find(b.GetType(), name) != null;

        public static object Send(Object b, string name, object arg = null)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null) return null;
            object result = null;
            Guard(() => result = m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }));
            return result;
        }

        public static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogException(e);
            }
        }
    }
}
