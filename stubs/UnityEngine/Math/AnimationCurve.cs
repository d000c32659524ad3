// Stand-in for Unity's AnimationCurve and Keyframe (engine not available here): keyframes joined by cubic
// Hermite segments built from each key's in/out tangents, held at the first and last key's value outside their times.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        // A copy, sorted by time, like Unity's.
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (p, q) => p.time.CompareTo(q.time));
            }
        }

        public int length { get { return m_Keys.Length; } }

        public Keyframe this[int index] { get { return m_Keys[index]; } }

        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            // An infinite tangent makes a step: hold the left key's value.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (t3 - t2) * m1 + (-2f * t3 + 3f * t2) * k1.value;
        }

        // Smooth tangent for the new key: the slope between its neighbours (or to its only neighbour).
        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index < 0) return index;
            Keyframe prev = index > 0 ? m_Keys[index - 1] : m_Keys[index];
            Keyframe next = index < m_Keys.Length - 1 ? m_Keys[index + 1] : m_Keys[index];
            float slope = next.time > prev.time ? (next.value - prev.value) / (next.time - prev.time) : 0f;
            m_Keys[index].inTangent = slope;
            m_Keys[index].outTangent = slope;
            return index;
        }

        // Returns the new key's index, or -1 when a key already sits at that time.
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < m_Keys.Length && m_Keys[index].time < key.time) index++;
            if (index < m_Keys.Length && m_Keys[index].time == key.time) return -1;
            Keyframe[] k = new Keyframe[m_Keys.Length + 1];
            Array.Copy(m_Keys, 0, k, 0, index);
            k[index] = key;
            Array.Copy(m_Keys, index, k, index + 1, m_Keys.Length - index);
            m_Keys = k;
            return index;
        }
    }
}
