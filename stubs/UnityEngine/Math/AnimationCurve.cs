// Stand-in for UnityEngine.AnimationCurve (Unity engine): keys evaluated with cubic Hermite segments; clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null) this.keys = keys;
        }

        public AnimationCurve() { }

        public Keyframe[] keys
        {
            get => m_Curve.ToArray();
            set
            {
                m_Curve.Clear();
                if (value != null) m_Curve.AddRange(value);
                m_Curve.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public Keyframe this[int index] => m_Curve[index];
        public int length => m_Curve.Count;

        public float Evaluate(float time)
        {
            int n = m_Curve.Count;
            if (n == 0) return 0f;
            if (n == 1 || time <= m_Curve[0].time) return m_Curve[0].value;
            if (time >= m_Curve[n - 1].time) return m_Curve[n - 1].value;
            int i = 1;
            while (m_Curve[i].time < time) i++;
            Keyframe k0 = m_Curve[i - 1], k1 = m_Curve[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value; // stepped
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }

        // Returns the new key's index, or -1 when a key already has that time.
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Curve.Count && m_Curve[i].time < key.time) i++;
            if (i < m_Curve.Count && m_Curve[i].time == key.time) return -1;
            m_Curve.Insert(i, key);
            return i;
        }

        // The new key gets smooth tangents from its neighbours.
        public int AddKey(float time, float value)
        {
            int i = AddKey(new Keyframe(time, value));
            if (i >= 0) SmoothTangents(i, 0f);
            return i;
        }

        /// <summary>
        /// The weight argument is never read in this stub, while Unity's SmoothTangents uses it to
        /// shape the tangents.
        /// </summary>
        public void SmoothTangents(int index, float weight)
        {
            Keyframe k = m_Curve[index];
            float slope = 0f;
            bool hasPrev = index > 0, hasNext = index < m_Curve.Count - 1;
            if (hasPrev && hasNext)
            {
                Keyframe p = m_Curve[index - 1], q = m_Curve[index + 1];
                float m1 = (k.value - p.value) / (k.time - p.time), m2 = (q.value - k.value) / (q.time - k.time);
                slope = (m1 + m2) * 0.5f;
            }
            else if (hasPrev) slope = (k.value - m_Curve[index - 1].value) / (k.time - m_Curve[index - 1].time);
            else if (hasNext) slope = (m_Curve[index + 1].value - k.value) / (m_Curve[index + 1].time - k.time);
            k.inTangent = slope;
            k.outTangent = slope;
            m_Curve[index] = k;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public bool Equals(AnimationCurve other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (m_Curve.Count != other.m_Curve.Count) return false;
            for (int i = 0; i < m_Curve.Count; i++)
                if (!m_Curve[i].Equals(other.m_Curve[i])) return false;
            return true;
        }

        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => m_Curve.Count;
    }
}
