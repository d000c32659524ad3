// Stand-in for Unity's GameObject (engine not available here): components, layer, tag, activation with
// Awake/OnEnable/OnDisable, lookups by type and name, and the message sending the engine's loop uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keepOnLoad;
        Transform transformValue;

        /// <summary>
        /// Unity accepts only layers 0 to 31 and logs an error otherwise, but this setter stores
        /// any int.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Unity throws when a tag that is not defined in its tag list is set, but this stub stores
        /// any string.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get { return transformValue; } }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { Activate(); }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponentInternal(t);
            Activate();
        }
        internal GameObject(string name, bool internalCreate)
        {
            this.name = name;
            transformValue = new Transform();
            AttachComponent(transformValue);
            all.Add(this);
        }

        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfValue) return false;
                return true;
            }
        }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            if (!value)
            {
                List<Behaviour> wasEnabled = activeInHierarchy ? EnabledBehavioursInHierarchy() : null;
                activeSelfValue = false;
                if (wasEnabled != null) foreach (Behaviour b in wasEnabled) b.SendDisable();
            }
            else
            {
                activeSelfValue = true;
                Activate();
            }
        }

        /// <summary>Sends Awake and OnEnable to the components of this hierarchy that now became active.</summary>
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (GameObject go in HierarchyObjects(false))
                foreach (Component c in go.components.ToArray())
                    c.Activated();
        }

        internal List<GameObject> HierarchyObjects(bool includeInactive)
        {
            var list = new List<GameObject>();
            Collect(this, list, includeInactive);
            return list;
        }
        static void Collect(GameObject go, List<GameObject> list, bool includeInactive)
        {
            if (go.destroyed || (!includeInactive && !go.activeSelfValue)) return;
            list.Add(go);
            foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, list, includeInactive);
        }
        List<Behaviour> EnabledBehavioursInHierarchy()
        {
            return HierarchyObjects(false).SelectMany(g => g.components).OfType<Behaviour>().Where(b => b.enabledValue && b.awoken).ToList();
        }

        internal void AttachComponent(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
        }

        internal Component AddComponentInternal(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponentInternal(t);
            Component c = (Component)Activator.CreateInstance(type, true);
            if (c is MonoBehaviour) InitSerializedFields(c);
            AttachComponent(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = AddComponentInternal(type);
            if (activeInHierarchy) Activate();
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (!c.destroyed && c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }
        public Component GetComponentInChildren(Type type)
        {
            return HierarchyObjects(false).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return HierarchyObjects(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        /// <summary>
        /// Unity's GetComponentInParent without includeInactive returns only components on active
        /// objects, but this loop also returns a component found on an inactive object or parent.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null && !c.Equals(null)) return c;
            }
            return default(T);
        }

        public bool CompareTag(string value) { return tag == value; }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split('/');
                GameObject root = all.FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
                Transform t = root != null ? root.transform.Find(string.Join("/", parts.Skip(1))) : null;
                return parts.Length == 1 ? root : (t != null && t.gameObject.activeInHierarchy ? t.gameObject : null);
            }
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>Unity-style message to every MonoBehaviour on this object (none while inactive).</summary>
        internal void SendMessageInternal(string methodName, object arg)
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed) Messages.Send(m, methodName, arg);
        }

        /// <summary>
        /// Unity's SendMessage without options requires a receiver and logs an error when no script
        /// has the method, but this stub then does nothing.
        /// </summary>
        public void SendMessage(string methodName) { SendMessageInternal(methodName, null); }
        public void SendMessage(string methodName, object value) { SendMessageInternal(methodName, value); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy)
                foreach (Behaviour b in EnabledBehavioursInHierarchy()) b.SendDisable();
            foreach (GameObject go in HierarchyObjects(true))
            {
                foreach (Component c in go.components) c.destroyed = true;
                go.destroyed = true;
                all.Remove(go);
            }
            if (transform.parent != null) transform.parent.children.Remove(transform);
        }
    }
}
