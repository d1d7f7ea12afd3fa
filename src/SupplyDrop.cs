/*
 * Spawns a networked supply crate at each HighlightParent in this object or its children. A random
 * pause separates the spawns, and the action completes after the last one. Each crate
 * independently has about a one-in-ten chance of being the special crate.
 */
using UnityEngine;
using System.Collections;

public class SupplyDrop : TriggeredAction
{
    [SerializeField]
    private Prop m_supplyCrate;

    [SerializeField]
    private Prop m_supplyCrateSpecial;

    private GameObject[] m_spawns;

    protected override void OnActivated()
    {
        StartCoroutine(SpawnCrates());
    }

    private IEnumerator SpawnCrates()
    {
        var spawns = GetComponentsInChildren<HighlightParent>();
        
        foreach (var spawnLoc in spawns) 
		{
            bool isSpecial = PickRandomCrate();

            // A special roll with no special prefab falls through to the regular crate. With
            // neither prefab set, nothing spawns but the pause still happens.
            if (isSpecial && m_supplyCrateSpecial != null)
            {
                Roost.Util.NetworkInstantiatePrefabOnSpawnPoint<Prop>(m_supplyCrateSpecial, spawnLoc.transform, null);
            }
            else if(m_supplyCrate != null)
            {
                Roost.Util.NetworkInstantiatePrefabOnSpawnPoint<Prop>(m_supplyCrate, spawnLoc.transform, null);
            }

            // The pause of 0 to 1 seconds also follows the last crate, so Complete is delayed by
            // it too.
            yield return new WaitForSeconds(Random.Range(0.0f, 1.0f));
        }
        
        Complete();

    }

    private bool PickRandomCrate()
    {
        float itemPicker = Random.Range(0.0f, 1.0f);
        bool isSpecial = false;

        // The float overload includes both ends, so rolls from 0.9 to 1.0 give a special crate.
        if (itemPicker >= 0.9f)
        {
            isSpecial = true;
        }
        Debug.Log(itemPicker);
        return isSpecial;
    }

 }
