/*
 * Replaces the game's objective text with the configured message and completes. The default is an
 * empty string.
 */
using UnityEngine;

public class SetObjectiveAction : TriggeredAction 
{
	[SerializeField]
	private string m_message = string.Empty;
	
	protected override void OnActivated()
	{
        GameManager.Instance.GameData.Objective = m_message;

		Complete();
	}
}
