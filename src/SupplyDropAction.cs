/*
 * Activates each PassThruAction among this object's direct children in turn, with a random pause
 * between them. It completes once all children are done.
 */
using UnityEngine;
using System.Collections;

public class SupplyDropAction : TriggeredAction
{
    protected override void OnActivated()
    {
        StartCoroutine(UnhidePods());
    }

    private IEnumerator UnhidePods()
    {
        foreach (Transform childTransform in transform)
        {
            PassThruAction action = childTransform.GetComponent<PassThruAction>();
            if (action != null)
            {
                action.Activate(null);
            }

            // The pause happens after every child, including children without a PassThruAction and
            // the last child.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f, 1.0f));
        }

        Complete();
    }
}
