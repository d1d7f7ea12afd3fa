/*
 * Completes as soon as it is activated, doing nothing else.
 */
using UnityEngine;

public class PassThruAction : TriggeredAction
{
	protected override void OnActivated()
	{
		Complete();
	}
}
