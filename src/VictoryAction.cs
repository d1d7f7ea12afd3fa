/*
 * On activation, asserts server role and a game mode, calls the mode's Victory, then completes.
 */
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

public class VictoryAction : TriggeredAction
{
	protected override void OnActivated ()
	{
		Debug.Assert (Singleton_MonoBehaviour <ConnectionManager>.Instance.IsServer);
		Debug.Assert (GameManager.Instance.Mode != null);
		GameManager.Instance.Mode.Victory ();
		Complete ();
	}
}
