// Stand-in for Unity's Rigidbody2D (engine not available here): no gravity and no solver (the game resolves its
// own collisions); each fixed step PhysicsEngine moves the body to its MovePosition target or by velocity * dt.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
        internal bool hasTarget;
        internal Vector2 target;

        public Rigidbody2D() { all.Add(this); }

        public Vector2 velocity { get; set; }
        public bool isKinematic { get; set; }
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>Moves the body to the position in the next physics step.</summary>
        public void MovePosition(Vector2 position) { target = position; hasTarget = true; }
        /// <summary>Bodies never sleep here, so there is nothing to wake.</summary>
        public void WakeUp() { }

        internal void Step(float dt)
        {
            if (hasTarget) position = target;
            else if (velocity != Vector2.zero) position += velocity * dt;
            hasTarget = false;
        }

        protected internal override void OnCloned(Object original, Dictionary<Object, Object> map) { all.Add(this); hasTarget = false; }
    }
}
