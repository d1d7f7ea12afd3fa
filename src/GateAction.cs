/*
 * Completes once all (AND) or any (OR) of the listed actions report complete, checked every frame.
 * Because it derives from LevelLoadedAction, OnGameStart can also activate it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;



public class GateAction : LevelLoadedAction
{
    // data members:
    [SerializeField]
    bool m_andGate = true;

    [SerializeField]
    TriggeredAction[] m_actions = new TriggeredAction[0];


    ///
    /// Protected/private member functions:
    ///

    protected override void OnActivated()
    {
        StartCoroutine(WaitForCompletion());
    }

    IEnumerator WaitForCompletion()
    {
        while (true)
        {
            // Null entries are ignored. All over no remaining actions is true, so an AND gate with
            // none completes on its first check. Any over none is false, so an OR gate with none
            // keeps waiting.
            var actions = m_actions.Where(action => action != null);
            
            // AndGate
            if (m_andGate)
            {
                bool allHit = actions.All(action => action.IsComplete());
                if (allHit)
                {
                    break;
                }
            }

            // OrGate
            if (!m_andGate)
            {
                var anyHit = actions.Any(action => action.IsComplete());

                if (anyHit)
                {
                    break;
                }
            }

            yield return new WaitForEndOfFrame();
        }  

        Complete();
    }
}
