/*
 * Tracks recent kills in a first-in, first-out queue. Every entry gets a timer of the same fixed
 * age, and Update drops expired entries from the front; AddEntry calls it after each insert. Count
 * queries run over whatever remains, optionally filtered by a kill stat and narrowed to entries
 * whose timers have a recent window of time left.
 */
using System.Collections.Generic;
using System.Linq;
using Roost;

public class EnemyKillQueue
{
	public class Entry
	{
		public readonly Timer Timer;
		public readonly HitInfo HitInfo;
		public readonly EnemyDefinition EnemyDefinition;

		public Entry()
		{
		}

		public Entry(Timer timer, HitInfo hitInfo, EnemyDefinition enemyDefinition)
		{
			this.Timer = timer;
			this.HitInfo = hitInfo;
			this.EnemyDefinition = enemyDefinition;
		}

		public Entry(float timeSeconds, HitInfo hitInfo, EnemyDefinition enemyDefinition)
		{
            Timer = new Timer(timeSeconds);
            this.HitInfo = hitInfo;
            this.EnemyDefinition = enemyDefinition;
        }
	}

	private readonly float m_entryAgeSeconds;
	private readonly Queue<Entry> m_queue;

	public EnemyKillQueue(float entryAgeSeconds)
	{
		this.m_queue = new Queue<Entry>();
		this.m_entryAgeSeconds = entryAgeSeconds;
	}

	public void AddEntry(HitInfo hitInfo, EnemyDefinition enemyDefinition)
	{
        m_queue.Enqueue(new Entry(m_entryAgeSeconds, hitInfo, enemyDefinition));
        Update();
    }

	/// <summary>
	/// Stops at the first entry whose timer has not elapsed, so only expired entries at the front
	/// are removed.
	/// </summary>
	public void Update()
	{
		if (m_queue.Count == 0)
			return;

		while (m_queue.Count != 0 && m_queue.Peek().Timer.HasElapsed)
			m_queue.Dequeue();
	}

	public int GetTotalEnemyCount()
	{
		return m_queue.Count;
	}

	public int GetEnemyCountForWindow(float windowSeconds)
	{
		return GetEnemyCountForWindow(m_queue, windowSeconds);
	}

	/// <summary>
	/// An entry counts when its timer is still running and at least age minus window seconds
	/// remain. With an age of 5 and a window of 2, only entries with 3 or more seconds left count.
	/// Elapsed entries not yet dequeued are excluded by the HasElapsed check.
	/// </summary>
	private int GetEnemyCountForWindow(IEnumerable<Entry> queue, float windowSeconds)
	{
		return queue.Count((entry) => !entry.Timer.HasElapsed && entry.Timer.SecondsRemaining >= m_entryAgeSeconds - windowSeconds);
	}

	public IEnumerable<Entry> GetEnemiesForKillStat(Stat stat)
	{
		// Filters lazily, so the result reflects the queue at the time it is enumerated.
		return m_queue.Where((entry) => entry.HitInfo.KillStats.Contains(stat));
	}

	public int GetEnemyCountForKillStat(Stat stat)
	{
		return GetEnemiesForKillStat(stat).Count();
	}

	public int GetEnemyCountForKillStatAndWindowSeconds(Stat stat, float windowSeconds)
	{
		return GetEnemyCountForWindow(GetEnemiesForKillStat(stat), windowSeconds);
	}
}
