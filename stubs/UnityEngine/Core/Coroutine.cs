// Stand-in for UnityEngine's coroutines (engine not present): Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Waits for this many seconds of scaled time (Time.timeScale applies).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    /// <summary>Resumes after every LateUpdate of the frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A running routine on a MonoBehaviour; yield it to wait for its end.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        enum Wait
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Other
        }

        static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        readonly List<Coroutine> m_waiters = new List<Coroutine>();
        Wait m_wait;
        int m_waitFrame;
        int m_waitPhase;
        double m_resumeTime;
        bool m_done;
        bool m_stepping;

        Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
            m_stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            owner.m_coroutines.Add(c);
            s_running.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop()
        {
            if (m_done)
            {
                return;
            }
            m_done = true;
            m_owner.m_coroutines.Remove(this);
            s_running.Remove(this);
        }

        /// <summary>Runs the routine until its next wait (nested IEnumerators run in place).</summary>
        void Advance()
        {
            if (m_stepping)
            {
                return;
            }
            m_stepping = true;
            m_wait = Wait.None;
            try
            {
                while (!m_done)
                {
                    IEnumerator top = m_stack.Peek();
                    bool moved;
                    try
                    {
                        moved = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Stop();
                        return;
                    }
                    if (m_done)
                    {
                        return;
                    }
                    if (!moved)
                    {
                        m_stack.Pop();
                        if (m_stack.Count == 0)
                        {
                            Finish();
                            return;
                        }
                        continue;
                    }
                    object yielded = top.Current;
                    if (yielded is IEnumerator nested)
                    {
                        m_stack.Push(nested);
                        continue;
                    }
                    if (yielded is Coroutine other)
                    {
                        if (other.m_done)
                        {
                            continue;
                        }
                        other.m_waiters.Add(this);
                        m_wait = Wait.Other;
                        return;
                    }
                    m_waitFrame = Time.frameCount;
                    m_waitPhase = s_endPhase;
                    if (yielded is WaitForSeconds s)
                    {
                        m_wait = Wait.Seconds;
                        m_resumeTime = Time.preciseTime + s.m_seconds - 1e-6;
                    }
                    else if (yielded is WaitForEndOfFrame)
                    {
                        m_wait = Wait.EndOfFrame;
                    }
                    else
                    {
                        // Every other yielded value, null included, resumes after Update of a
                        // later frame, as null does in Unity; this stub gives no other yield
                        // instruction a wait of its own.
                        m_wait = Wait.NextFrame;
                    }
                    return;
                }
            }
            finally
            {
                m_stepping = false;
            }
        }

        /// <summary>Ended normally: whoever yielded this coroutine resumes at once.</summary>
        void Finish()
        {
            Stop();
            foreach (Coroutine waiter in m_waiters.ToArray())
            {
                if (!waiter.m_done && waiter.m_wait == Wait.Other && waiter.HostAlive())
                {
                    waiter.Advance();
                }
            }
            m_waiters.Clear();
        }

        bool HostAlive()
        {
            return !m_owner.m_destroyed && m_owner.m_gameObject != null && m_owner.m_gameObject.activeInHierarchy;
        }

        /// <summary>Frame loop: resumes routines waiting on a frame (endOfFrame false) or on the end of frame (true).</summary>
        internal static void RunPhase(bool endOfFrame)
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (c.m_done)
                {
                    continue;
                }
                if (!c.HostAlive())
                {
                    c.Stop();
                    continue;
                }
                bool due;
                switch (c.m_wait)
                {
                    case Wait.NextFrame:
                        due = !endOfFrame && Time.frameCount > c.m_waitFrame;
                        break;
                    case Wait.Seconds:
                        due = !endOfFrame && Time.frameCount > c.m_waitFrame && Time.preciseTime >= c.m_resumeTime;
                        break;
                    case Wait.EndOfFrame:
                        due = endOfFrame && c.m_waitPhase < s_endPhase;
                        break;
                    default:
                        due = false;
                        break;
                }
                if (due)
                {
                    c.Advance();
                }
            }
        }

        /// <summary>Counts end-of-frame phases, so a routine that yields WaitForEndOfFrame inside one waits for the next.</summary>
        static int s_endPhase;

        internal static void RunEndOfFrame()
        {
            s_endPhase++;
            RunPhase(true);
        }

        /// <summary>Stops every routine hosted on this object's behaviours (deactivated or destroyed).</summary>
        internal static void StopAllOn(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                }
            }
        }

        internal static void ClearAll()
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                c.Stop();
            }
            s_running.Clear();
        }
    }
}
