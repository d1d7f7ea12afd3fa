/// <summary>
/// Holds the wave challenge settings, which are awards, UI toggles, the progress bar label, the
/// delay between waves and the waves array, and builds a GameChallengeWaves from them for the
/// current game mode.
/// </summary>
public class WaveChallengeAction : GameChallengeAction
{
    // Public
    public bool ShowProgressBar;
    public AwardDefinition Award_WaveComplete;
    public AwardDefinition Award_WaveMVP;
    public bool ShowWaveUI = true;
    public bool ShowEnemyUI = true;
    public string ProgressBarLabel = "UPLOAD PROGRESS";
    public float TimeBetweenWavesSeconds = 10f;
    public WaveDefinition[] Waves = new WaveDefinition[0];

    protected override GameChallenge ConstructGameChallenge()
    {
        return new GameChallengeWaves(GameManager.Instance.Mode, this);
    }
}
