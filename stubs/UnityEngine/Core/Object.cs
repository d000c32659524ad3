// Stand-in for Unity's UnityEngine.Object (engine not available here): names, fake null after Destroy,
// end-of-frame destruction, DontDestroyOnLoad and Instantiate copying objects with their hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId = 1;
        int id = nextId++;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return id; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        /// <summary>
        /// Unity writes the full type name here, as in "Cube (UnityEngine.GameObject)", but this
        /// stub uses the short name.
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineHost.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>
        /// Unity applies DontDestroyOnLoad only to root objects and warns for a child, but this
        /// stub marks the root of the given object's hierarchy instead.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go.components)
                    if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is GameObject go) return Clone(go, parent, worldPositionStays);
            if (original is Component c) return Clone(c.gameObject, parent, worldPositionStays).GetComponent(c.GetType());
            Object copy = original.ShallowCopy();
            copy.objectName = original.name + "(Clone)";
            copy.OnCloned(original, new Dictionary<Object, Object>());
            return copy;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Instantiate(original, null, false);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            Object copy = Instantiate(original, position, rotation);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null) t.SetParent(parent, true);
            return copy;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

        /// <summary>Called on an engine object copied by Instantiate (after MemberwiseClone): deep-copy own state and remap references.</summary>
        protected internal virtual void OnCloned(Object original, Dictionary<Object, Object> map) { }

        internal Object ShallowCopy() { Object copy = (Object)MemberwiseClone(); copy.destroyed = false; copy.id = nextId++; return copy; }

        static GameObject Clone(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CloneHierarchy(original, map, pairs);
            copy.name = original.name + "(Clone)";
            foreach (var pair in pairs)
                CopyComponent(pair.Key, pair.Value, map);
            Transform ot = original.transform, ct = copy.transform;
            if (parent != null) ct.SetParent(parent, false);
            if (parent == null || worldPositionStays)
            {
                ct.position = ot.position;
                ct.rotation = ot.rotation;
            }
            copy.Activate();
            return copy;
        }

        static GameObject CloneHierarchy(GameObject original, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(original.name, true);
            copy.layer = original.layer;
            copy.tag = original.tag;
            copy.activeSelfValue = original.activeSelf;
            map[original] = copy;
            foreach (Component c in original.components)
            {
                if (c.destroyed) continue;
                Component cc;
                if (c is Transform)
                    cc = copy.transform;
                else if (c is MonoBehaviour)
                    cc = (Component)Activator.CreateInstance(c.GetType(), true);
                else
                {
                    cc = (Component)c.ShallowCopy();
                    cc.awoken = false;
                    if (cc is Behaviour b) b.started = false;
                }
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
                if (!(c is Transform)) copy.AttachComponent(cc);
            }
            foreach (Transform child in original.transform.children.ToArray())
            {
                if (child.gameObject.destroyed) continue;
                GameObject cchild = CloneHierarchy(child.gameObject, map, pairs);
                cchild.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Transform ft)
            {
                Transform tt = (Transform)to;
                tt.localPosition = ft.localPosition; tt.localRotation = ft.localRotation; tt.localScale = ft.localScale;
                return;
            }
            if (from is Behaviour fb) ((Behaviour)to).enabledValue = fb.enabledValue;
            if (from is MonoBehaviour)
            {
                for (Type t = from.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsSerialized(f)) continue;
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                    }
                }
            }
            else
            {
                to.OnCloned(from, map);
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // Unity serializes no multidimensional arrays and no arrays or lists whose elements
            // are arrays or lists, but this check and the next accept them when the innermost type
            // is serializable.
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsGenericType || t.IsInterface || t.IsAbstract) return false;
            // Unity serializes a custom struct only when it has the Serializable attribute, but
            // this check takes any value type.
            return t.IsValueType || t.IsSerializable;
        }

        /// <summary>As Unity's serializer does for a new script: serialized strings, arrays, lists, curves and
        /// serializable classes left null start empty.</summary>
        internal static void InitSerializedFields(object target, int depth = 0)
        {
            if (depth > 7) return;
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (!typeof(Object).IsAssignableFrom(ft) && !ft.IsValueType && !ft.IsAbstract)
                    {
                        object value = Activator.CreateInstance(ft, true);
                        f.SetValue(target, value);
                        if (!ft.IsGenericType && ft.Namespace != "UnityEngine") InitSerializedFields(value, depth + 1);
                    }
                }
            }
        }

        /// <summary>Copies a serialized value; references to objects inside the copied hierarchy point into the copy.</summary>
        internal static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : value;
            if (value is Array a)
            {
                Array c = (Array)a.Clone();
                for (int i = 0; i < c.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map), i);
                return c;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList c = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) c.Add(CopyValue(item, map));
                return c;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || (t.IsValueType && t.Namespace == "UnityEngine")) return value;
            object copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
            // Unity's serializer copies only public or SerializeField fields without
            // NonSerialized, but this copies every writable instance field of a serializable type,
            // private ones included.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (IsSerializableType(f.FieldType) && !f.IsInitOnly) f.SetValue(copy, CopyValue(f.GetValue(value), map));
            return copy;
        }
    }
}
