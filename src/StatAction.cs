/*
 * Awards a stat to the activating player or to all valid players, then completes.
 */
using UnityEngine;

public class StatAction : TriggeredAction 
{
	[SerializeField]
	private Stat m_stat;

	[SerializeField]
	private bool m_activatorOnly;

	[SerializeField]
	private int m_amount = 1;

	protected override void OnActivated()
	{
		// With no stat set, nothing is awarded but the action still completes.
		if (m_stat != null)
		{
			if (m_activatorOnly)
			{
				// This path reads Activator.Data, so it relies on a player having activated the
				// action.
				GameManager.Instance.AwardStat(Activator.Data, m_stat, m_amount);
			}
			else
			{
				foreach (PlayerData playerData in GameManager.Instance.GameData.ValidPlayers)
				{
					GameManager.Instance.AwardStat(playerData, m_stat, m_amount);
				}
			}
		}

		Complete();
	}
}
