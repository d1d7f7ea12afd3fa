using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for objects that are not MonoBehaviours. Each keeper has its own hidden host
/// object that survives scene loads, so stopping or releasing one keeper leaves the others running.
/// </summary>
public class CoroutineKeeper
{
	private class Host : MonoBehaviour
	{
	}

	private Host m_host;

	private CoroutineKeeper()
	{
	}

	public static CoroutineKeeper Create()
	{
		GameObject hostObject = new GameObject("CoroutineKeeper");
		Object.DontDestroyOnLoad(hostObject);

		CoroutineKeeper keeper = new CoroutineKeeper();
		keeper.m_host = hostObject.AddComponent<Host>();
		return keeper;
	}

	public Coroutine StartCoroutine(IEnumerator routine)
	{
		Roost.Debug.Assert(m_host != null);
		return m_host.StartCoroutine(routine);
	}

	public void StopAllCoroutines()
	{
		if(m_host != null)
		{
			m_host.StopAllCoroutines();
		}
	}

	/// <summary>
	/// Stops every coroutine and destroys the host at the end of the frame; the keeper cannot be
	/// used afterwards (a coroutine started later in the same frame stops with the host).
	/// </summary>
	public void Release()
	{
		if(m_host != null)
		{
			m_host.StopAllCoroutines();
			Object.Destroy(m_host.gameObject);
		}
	}
}
