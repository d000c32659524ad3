// Stand-in for Unity's script message dispatch (engine not available here): the most derived method of a name,
// private or protected included, inherited when the script declares none; a hidden base method is not called too.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo found;
            if (cache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                    {
                        found = m;
                        if (m.GetParameters().Length == 0) break;
                    }
                }
            }
            cache[key] = found;
            return found;
        }

        internal static void Send(Component target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { arg };
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Unity logs a script's exception and goes on with the frame; the host keeps them for its caller.
                EngineHost.errors.Add(e.InnerException);
                Debug.LogError(target.GetType().Name + "." + name + ": " + e.InnerException);
            }
        }
    }
}
