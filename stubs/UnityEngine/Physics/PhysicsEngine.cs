// The physics part of the stand-in's player loop (not part of Unity's API): each fixed step it moves the bodies,
// finds the overlapping collider pairs (2D with 2D, 3D with 3D, at least one with a body, not both on one body)
// and sends the trigger and collision messages for pairs that began, continued (3D collisions) or ended.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class PhysicsEngine
    {
        // Unity's contact skins: Box2D's polygon radius (0.01) around both 2D shapes; PhysX's default contact offset
        // (0.01) on both colliders of a solid 3D pair (3D triggers overlap exactly). A body resting on a face touches it.
        const float Skin2D = 0.02f, Skin3D = 0.02f;

        sealed class Entry
        {
            internal Component collider, body;
            internal bool trigger;
            internal List<Vector2[]> pieces;
            internal Vector2 min, max;
            internal Shape3 shape;
        }

        sealed class Pair
        {
            internal Component a, b;
            internal bool trigger, is3D;
            internal List<GameObject> targetsA, targetsB;
        }

        static Dictionary<(int, int, bool), Pair> pairs2D = new Dictionary<(int, int, bool), Pair>();
        static Dictionary<(int, int, bool), Pair> pairs3D = new Dictionary<(int, int, bool), Pair>();

        internal static void Step(float dt)
        {
            Rigidbody2D.all.RemoveAll(b => b.destroyed);
            foreach (Rigidbody2D body in Rigidbody2D.all.ToArray())
                if (!body.destroyed && body.gameObject.activeInHierarchy) body.Step(dt);
            Rigidbody.all.RemoveAll(b => b.destroyed);
            foreach (Rigidbody body in Rigidbody.all.ToArray())
                if (!body.destroyed && body.gameObject.activeInHierarchy) body.Step(dt);

            Collider2D.all.RemoveAll(c => c.destroyed);
            var entries2D = new List<Entry>();
            foreach (Collider2D c in Collider2D.all.ToArray())
            {
                if (!c.live) continue;
                var e = new Entry { collider = c, body = c.attachedRigidbody, trigger = c.isTrigger, pieces = c.WorldPieces() };
                if (e.pieces.Count == 0) continue;
                Geometry2D.Aabb(e.pieces, out e.min, out e.max);
                entries2D.Add(e);
            }
            pairs2D = Update(pairs2D, entries2D, false);

            Collider.all.RemoveAll(c => c.destroyed);
            var entries3D = new List<Entry>();
            foreach (Collider c in Collider.all.ToArray())
                if (c.live) entries3D.Add(new Entry { collider = c, body = c.attachedRigidbody, trigger = c.isTrigger, shape = c.WorldShape() });
            pairs3D = Update(pairs3D, entries3D, true);
        }

        internal static void Clear()
        {
            pairs2D.Clear();
            pairs3D.Clear();
            Collider2D.all.Clear();
            Collider.all.Clear();
            Rigidbody2D.all.Clear();
            Rigidbody.all.Clear();
            Physics2D.queriesHitTriggers = true;
            Physics.queriesHitTriggers = true;
        }

        static bool Overlap(Entry a, Entry b, bool is3D)
        {
            if (is3D) return Shape3.Separation(a.shape, b.shape) <= (a.trigger || b.trigger ? 0f : Skin3D);
            if (a.min.x > b.max.x + Skin2D || b.min.x > a.max.x + Skin2D || a.min.y > b.max.y + Skin2D || b.min.y > a.max.y + Skin2D) return false;
            foreach (Vector2[] pa in a.pieces)
                foreach (Vector2[] pb in b.pieces)
                    if (Geometry2D.Distance(pa, pb) <= Skin2D) return true;
            return false;
        }

        static List<GameObject> Targets(Entry e)
        {
            var list = new List<GameObject> { e.collider.gameObject };
            if (e.body != null && e.body.gameObject != e.collider.gameObject) list.Add(e.body.gameObject);
            return list;
        }

        static Dictionary<(int, int, bool), Pair> Update(Dictionary<(int, int, bool), Pair> previous, List<Entry> entries, bool is3D)
        {
            var current = new Dictionary<(int, int, bool), Pair>();
            for (int i = 0; i < entries.Count; i++)
            {
                for (int j = i + 1; j < entries.Count; j++)
                {
                    Entry a = entries[i], b = entries[j];
                    if ((a.body == null && b.body == null) || a.body == b.body || !Overlap(a, b, is3D)) continue;
                    if (a.collider.GetInstanceID() > b.collider.GetInstanceID()) { Entry s = a; a = b; b = s; }
                    bool trigger = a.trigger || b.trigger;
                    var key = (a.collider.GetInstanceID(), b.collider.GetInstanceID(), trigger);
                    current[key] = new Pair { a = a.collider, b = b.collider, trigger = trigger, is3D = is3D, targetsA = Targets(a), targetsB = Targets(b) };
                }
            }
            foreach (var old in previous)
            {
                if (current.ContainsKey(old.Key)) continue;
                Pair p = old.Value;
                // Unity 5's 3D physics sends nothing for a destroyed collider (the game's TriggerBlock relies on it);
                // 2D sends the exit to the side that is still there.
                if (is3D && (p.a.destroyed || p.b.destroyed || p.a.gameObject.destroyed || p.b.gameObject.destroyed)) continue;
                Send(p, "Exit");
            }
            foreach (var now in current)
            {
                if (!previous.ContainsKey(now.Key)) Send(now.Value, "Enter");
                else if (is3D && !now.Value.trigger) Send(now.Value, "Stay");
            }
            return current;
        }

        static void Send(Pair p, string phase)
        {
            string name = (p.trigger ? "OnTrigger" : "OnCollision") + phase + (p.is3D ? "" : "2D");
            foreach (GameObject go in p.targetsA) go.SendMessageInternal(name, Arg(p, p.b));
            foreach (GameObject go in p.targetsB) go.SendMessageInternal(name, Arg(p, p.a));
        }

        static object Arg(Pair p, Component other)
        {
            if (p.trigger) return other;
            return p.is3D ? (object)new Collision((Collider)other) : new Collision2D((Collider2D)other);
        }
    }
}
