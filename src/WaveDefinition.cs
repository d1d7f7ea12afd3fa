/*
 * A wave groups its start and completion actions with its encounters, and each encounter reports
 * its enemy total and keeps one kill callback.
 */
using UnityEngine;

public class WaveDefinition : MonoBehaviour
{
    // Public
    public TriggeredAction OnWaveStarted;
    public TriggeredAction OnWaveComplete;
    public EncounterBase[] Encounters = new EncounterBase[0];
}

public abstract class EncounterBase : TriggeredAction
{
    // Public
    public void RegisterOnEnemyKilledCallback(System.Action onEnemyKilled) { m_onEnemyKilled = onEnemyKilled; }
    public abstract int GetTotalEnemiesInEncounter();

    // Protected
    protected System.Action m_onEnemyKilled { get; private set; }
}
