// Stand-in for Unity's Component, Behaviour and MonoBehaviour (engine not available here): lookups through the
// owning GameObject, enabled state with OnEnable/OnDisable, and the Awake/Start bookkeeping of the player loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectValue;
        internal bool awoken;

        public GameObject gameObject { get { return gameObjectValue; } }
        public Transform transform { get { return gameObjectValue.transform; } }
        public override string name { get { return gameObjectValue != null ? gameObjectValue.name : base.name; } set { if (gameObjectValue != null) gameObjectValue.name = value; else base.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        [Obsolete] public Animation animation { get { return GetComponent<Animation>(); } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        /// <summary>
        /// An undefined tag just gives false here, where Unity logs an error.
        /// </summary>
        public bool CompareTag(string value) { return gameObject.tag == value; }
        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }

        /// <summary>The object became active in the hierarchy (or the component was added to an active one).</summary>
        internal virtual void Activated() { awoken = true; }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole GameObject, unlike Unity, which
            // refuses to destroy a Transform and logs an error.
            if (this is Transform) { gameObject.DestroyNow(); return; }
            // Only OnDisable is sent here; unlike Unity, no OnDestroy reaches a MonoBehaviour that
            // is destroyed.
            if (this is Behaviour b && b.enabledValue && awoken && gameObject.activeInHierarchy) b.SendDisable();
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool started;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue) return;
                enabledValue = value;
                if (!awoken || destroyed || !gameObject.activeInHierarchy) return;
                if (value) SendEnable(); else SendDisable();
            }
        }
        public bool isActiveAndEnabled { get { return enabledValue && !destroyed && gameObject.activeInHierarchy; } }

        internal override void Activated()
        {
            if (!awoken)
            {
                awoken = true;
                if (this is MonoBehaviour) Messages.Send(this, "Awake", null);
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabledValue) SendEnable();
        }

        internal void SendEnable()
        {
            if (this is MonoBehaviour) Messages.Send(this, "OnEnable", null);
            if (!started) EngineHost.pendingStart.Add(this);
        }
        internal void SendDisable()
        {
            if (this is MonoBehaviour) Messages.Send(this, "OnDisable", null);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<KeyValuePair<string, float>> invokes = new List<KeyValuePair<string, float>>();

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
            EngineHost.invokers.Add(this);
        }
        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.Key == methodName); }
        public bool IsInvoking(string methodName) { return invokes.Exists(i => i.Key == methodName); }

        public static void print(object message) { Debug.Log(message); }
    }
}
