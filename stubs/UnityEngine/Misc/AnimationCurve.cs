// Stand-in for UnityEngine's AnimationCurve and Keyframe (engine not present): cubic Hermite between
// keys, clamp (Once/Clamp/ClampForever/Default), Loop or PingPong outside them; no keys evaluates to 0.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        private float m_time;
        private float m_value;
        private float m_inTangent;
        private float m_outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_time = time;
            m_value = value;
            m_inTangent = inTangent;
            m_outTangent = outTangent;
        }

        public float time { get { return m_time; } set { m_time = value; } }
        public float value { get { return m_value; } set { m_value = value; } }
        public float inTangent { get { return m_inTangent; } set { m_inTangent = value; } }
        public float outTangent { get { return m_outTangent; } set { m_outTangent = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        // Kept sorted by time; [Serializable] + [SerializeField] so Instantiate deep-copies a curve.
        [SerializeField] private List<Keyframe> m_keys = new List<Keyframe>();
        [SerializeField] private WrapMode m_preWrapMode = WrapMode.ClampForever;
        [SerializeField] private WrapMode m_postWrapMode = WrapMode.ClampForever;

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public Keyframe[] keys
        {
            get { return m_keys.ToArray(); }
            set
            {
                m_keys = new List<Keyframe>(value ?? new Keyframe[0]);
                m_keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return m_keys.Count; } }

        public WrapMode preWrapMode { get { return m_preWrapMode; } set { m_preWrapMode = value; } }
        public WrapMode postWrapMode { get { return m_postWrapMode; } set { m_postWrapMode = value; } }

        public float Evaluate(float time)
        {
            int count = m_keys.Count;
            if (count == 0)
            {
                return 0f;
            }
            Keyframe first = m_keys[0];
            Keyframe last = m_keys[count - 1];
            if (count == 1)
            {
                return first.value;
            }

            float start = first.time;
            float span = last.time - start;
            if (time < start)
            {
                time = Wrap(m_preWrapMode, time, start, span);
            }
            else if (time > last.time)
            {
                time = Wrap(m_postWrapMode, time, start, span);
            }

            for (int i = 1; i < count; i++)
            {
                if (time <= m_keys[i].time)
                {
                    return Hermite(m_keys[i - 1], m_keys[i], time);
                }
            }
            return last.value;
        }

        private static float Wrap(WrapMode mode, float time, float start, float span)
        {
            if (span <= 0f)
            {
                return start;
            }
            switch (mode)
            {
                case WrapMode.Loop:
                    float offset = (time - start) % span;
                    return start + (offset < 0f ? offset + span : offset);
                case WrapMode.PingPong:
                    return start + Mathf.PingPong(time - start, span);
                default:
                    return Mathf.Clamp(time, start, start + span);
            }
        }

        private static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                // Stepped key: hold the left value.
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
