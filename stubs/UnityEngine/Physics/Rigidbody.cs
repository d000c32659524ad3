// Stand-in for Unity's Rigidbody (engine not available here): no gravity and no solver; each fixed step
// PhysicsEngine moves the body to its MovePosition target or, unless kinematic, by velocity * dt.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> all = new List<Rigidbody>();
        internal bool hasTarget;
        internal Vector3 target;

        public Rigidbody() { all.Add(this); }

        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        /// <summary>Moves the body to the position in the next physics step.</summary>
        public void MovePosition(Vector3 position) { target = position; hasTarget = true; }
        /// <summary>Bodies never sleep here, so there is nothing to wake.</summary>
        public void WakeUp() { }

        internal void Step(float dt)
        {
            if (hasTarget) position = target;
            else if (!isKinematic && velocity != Vector3.zero) position += velocity * dt;
            hasTarget = false;
        }

        protected internal override void OnCloned(Object original, Dictionary<Object, Object> map) { all.Add(this); hasTarget = false; }
    }
}
