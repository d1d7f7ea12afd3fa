/*
 * Activates itself when it receives OnGameStart and completes as soon as it is activated.
 */
using UnityEngine;

public class LevelLoadedAction : TriggeredAction
{
	void OnGameStart()
	{
        Activate(null);
	}
	
    /// 
    /// Protected/private member functions:
    /// 

    protected override void OnActivated()
    {
        Complete();
    }
}
