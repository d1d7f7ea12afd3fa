/*
 * Stat assets are database entries identified by the inherited ID. The static Database property
 * reaches the shared StatDatabase through the application manager, asserting that each link in
 * that chain is non-null.
 */
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

/// <summary>
/// Stats for profiles
/// </summary>
[CreateAssetMenu]
public class Stat : DatabaseScriptableObject
{
    public static StatDatabase Database
    {
        get
        {
            Debug.Assert(ApplicationManager.Instance != null);
            Debug.Assert(ApplicationManager.Instance.GameplayDatabase != null);
            Debug.Assert(ApplicationManager.Instance.GameplayDatabase.StatDatabase != null);
            return ApplicationManager.Instance.GameplayDatabase.StatDatabase;
        }
    }
}
