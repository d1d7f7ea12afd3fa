/*
 * Runs a challenge made of consecutive waves of encounters, driven by the WaitForWaves coroutine
 * that StartChallenge launches. For each wave it counts enemies and hooks kill callbacks,
 * activates the encounters, and waits until all of them complete. It then gives awards and pauses
 * before the next wave; after the last wave it completes the action and the game challenge. Update
 * only copies the wave index and kill counters into GameData for the UI. ResetWaveAwardTracking
 * and GiveWaveAwards are virtual hooks called at wave start and end, so subclasses can add their
 * own awards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class GameChallengeWaves : GameChallenge
{
    public GameChallengeWaves(GameMode gameMode, WaveChallengeAction waveChallengeAction)
        : base(gameMode, waveChallengeAction)
    {
        Roost.Debug.Assert(waveChallengeAction != null);
        m_waveChallengeAction = waveChallengeAction;
    }

    public override void StartChallenge()
    {
        m_coroutineKeeper.StartCoroutine(WaitForWaves());
    }

    public override void CleanUp()
    {
        Data.WaveInfo = string.Empty;
        Data.EnemyCount = string.Empty;
        Data.ShowObjectiveBarUI = false;
        Data.ObjectiveBarHealth = 0;
        Data.ObjectiveBarLabel = string.Empty;
        base.CleanUp();
    }

    public override void Update()
    {
        // Expected to run only on the server, where the coroutine and kill callbacks update the
        // counters shown here.
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        if (m_waveChallengeAction.ShowWaveUI)
        {
            Data.WaveInfo = string.Format("波数 {0} / {1}", m_currentWave + 1, m_waveChallengeAction.Waves.Length);
        }

        if (m_waveChallengeAction.ShowEnemyUI)
        {
            // Shows remaining enemies: a wave of 10 with 4 killed shows 6.
            Data.EnemyCount = string.Format("敌人: {0}", m_totalEnemiesInWave - m_enemiesDefeatedInWave);
        }

        if (m_waveChallengeAction.ShowProgressBar)
        {
            // Finished waves plus this wave's kill share, scaled per wave. With 4 waves, index 1,
            // and 5 of 10 killed: 0.25 + 0.5 / 4 = 0.375. A wave with no enemies adds no share.
            float progress = 
                m_currentWave * 1.0f / (m_waveChallengeAction.Waves.Length * 1.0f) +
                m_enemiesDefeatedInWave * 1.0f / (Mathf.Max(m_totalEnemiesInWave, 1) * 1.0f) / m_waveChallengeAction.Waves.Length;

            Data.ShowObjectiveBarUI = true;
            Data.ObjectiveBarHealth = progress;
            Data.ObjectiveBarLabel = m_waveChallengeAction.ProgressBarLabel;
        }
    }

    private IEnumerator WaitForWaves()
    {
        foreach (var waveDefinition in m_waveChallengeAction.Waves)
        {
            Roost.Debug.Assert(waveDefinition != null);

            // Counters are reset and callbacks registered before any encounter activates, so early
            // kills are counted.
            OnWaveStarted(waveDefinition.Encounters);

            if (waveDefinition.OnWaveStarted != null)
            {
                waveDefinition.OnWaveStarted.Activate();
            }

            // Scores are recorded before the encounters activate, so each MVP gain covers the
            // whole wave.
            ResetWaveAwardTracking();

            foreach (var encounter in waveDefinition.Encounters)
            {
                if (encounter != null)
                {
                    encounter.Activate();
                }
            }
            // Polled once per frame and null entries are skipped, so a wave whose encounters are
            // all null finishes at once.
            while (waveDefinition.Encounters.Any(encounter => encounter != null && !encounter.IsComplete()))
            {
                yield return new WaitForEndOfFrame();
            }

            GiveWaveAwards();

            if (waveDefinition.OnWaveComplete != null)
            {
                waveDefinition.OnWaveComplete.Activate();
            }

            // There is no pause after the last wave, and the wave counter still advances past it
            // before completion.
            if (m_waveChallengeAction.Waves.LastOrDefault() != waveDefinition)
            {
                yield return new WaitForSeconds(m_waveChallengeAction.TimeBetweenWavesSeconds);
            }
            ++m_currentWave;
        }
        
        m_waveChallengeAction.Complete();
        GameManager.Instance.Mode.CompleteGameChallenge();
    }

    /// <summary>
    /// Callbacks are registered every wave on that wave's encounters, and each reported kill raises
    /// m_enemiesDefeatedInWave.
    /// </summary>
    private void OnWaveStarted(IEnumerable<EncounterBase> encounters)
    {
        m_totalEnemiesInWave = 0;
        m_enemiesDefeatedInWave = 0;

        foreach (var encounter in encounters.Where(encounter => encounter != null))
        {
            Roost.Debug.Assert(encounter != null);

            m_totalEnemiesInWave += encounter.GetTotalEnemiesInEncounter();
            encounter.RegisterOnEnemyKilledCallback(() =>
            {
                ++m_enemiesDefeatedInWave;
            });
        }
    }

    protected virtual void ResetWaveAwardTracking()
    {
        m_scoreAtWaveStart.Clear();

        foreach (PlayerData playerData in GameManager.Instance.GameData.ValidPlayers)
        {
            m_scoreAtWaveStart[playerData] = playerData.TotalScore;
        }
    }

    protected virtual void GiveWaveAwards()
    {
        if (m_waveChallengeAction.Award_WaveComplete != null)
        {
            GameManager.Instance.ApplyAwardAll(m_waveChallengeAction.Award_WaveComplete);
        }

        // MVP needs at least two players recorded at wave start. The largest positive score gain
        // wins and ties share it: gains of 50, 80 and 80 award both 80s, and there is no award if
        // nobody gained.
        if (m_waveChallengeAction.Award_WaveMVP != null && m_scoreAtWaveStart.Count > 1)
        {
            List<PlayerData> bestPlayers = new List<PlayerData>();
            int maxDelta = 0;

            foreach (var item in m_scoreAtWaveStart)
            {
                // Players who stopped being valid during the wave are skipped.
                if (!item.Key.ValidPlayer)
                {
                    continue;
                }

                int delta = item.Key.TotalScore - item.Value;
                if (delta > maxDelta)
                {
                    maxDelta = delta;
                    bestPlayers.Clear();
                    bestPlayers.Add(item.Key);
                }
                else if (delta == maxDelta && maxDelta > 0)
                {
                    bestPlayers.Add(item.Key);
                }
            }

            foreach (PlayerData playerData in bestPlayers)
            {
                GameManager.Instance.ApplyAward(playerData, m_waveChallengeAction.Award_WaveMVP, true);
            }
        }
    }

    private readonly WaveChallengeAction m_waveChallengeAction;

    int m_currentWave;

    int m_totalEnemiesInWave;
    int m_enemiesDefeatedInWave;

    /// <summary>
    /// Each valid player's TotalScore when the wave began; it is rebuilt every wave.
    /// </summary>
    Dictionary<PlayerData,int> m_scoreAtWaveStart = new Dictionary<PlayerData, int>();
}
