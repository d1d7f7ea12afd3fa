/*
 * Persistent singleton that registers itself on Awake and holds the prefabs and anchor transforms
 * for world-space UI such as health bars, nameplates and combat indicators. Each frame it shows or
 * hides the whole canvas at once by setting its alpha from the global ShowWorldUI setting, with no
 * fading.
 */
using Roost;
using UnityEngine;
using Debug = Roost.Debug;
using Random = UnityEngine.Random;

[PersistantSingleton]
public class WorldUI : Singleton_MonoBehaviour<WorldUI>
{
    public CanvasGroup CanvasGroup;

    public EnemyHealthBar EnemyHealthBarPrefab;

    public WorldWidget PlayerNameplate;

    public WorldWidget ReviveIndicatorPrefab;

    public WorldWidget EnemyAttackIndicator;

    public WorldWidget EnemyAttackIndicatorNoCounter;

    public WorldWidget StunnedIndicator;

    public WorldWidget CounterIndicator;

    public WorldWidget TeamAttackSetupIndicator;

    public WorldWidget TeamAttackButtonIndicator;

    public WorldWidget TeamAttackIndicator;

    public WorldWidget OwnershipIndicator;

    public UnityEngine.UI.Text WorldSpaceMessagePrefab;

    public Transform StunnedIndicatorPrefab;

    public Transform WorldUITransform;

    public Transform EnemyBarTransform;

    void Awake()
    {
        WorldUI.InitializeSingletonInstance(this);
        Debug.Assert(this.CanvasGroup != null);
    }

    void Update()
    {
        CanvasGroup.alpha = GlobalSettings.ShowWorldUI ? 1.0f : 0.0f;
    }
}
