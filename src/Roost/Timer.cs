/*
 * Measures a span of game time from construction using Time.time. HasElapsed becomes true only
 * once time strictly passes the end, Progress01 is clamped to 0–1, and SecondsRemaining goes
 * negative after expiry.
 */
using UnityEngine;

namespace Roost
{
  public class Timer
  {
    private readonly float m_timeSeconds;
    private readonly float m_timeWhenSet;
    private readonly float m_timeWhenElapsed;

    public Timer(float timeSeconds)
    {
      Debug.Assert(timeSeconds >= 0);
      m_timeSeconds = timeSeconds;
      m_timeWhenSet = Time.time;
      m_timeWhenElapsed = Time.time + timeSeconds;
    }

    public bool HasElapsed
    {
      get { return m_timeWhenElapsed < Time.time; }
    }

    public float Progress01
    {
      get { return Mathf.Clamp01((Time.time - m_timeWhenSet) / m_timeSeconds); }
    }

    public float SecondsRemaining
    {
      get { return m_timeWhenElapsed - Time.time; }
    }
  }
}
