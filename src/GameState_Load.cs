/*
 * Moves the local peer into the level the server reports. It shows a loading screen, pauses the
 * network message queue and loads the destination scene. It then resumes the queue and waits for
 * the local player's data to appear. GameState_Load_Initialize builds the UI before starting Load,
 * which matters because Load and SetupLoadingScreen assert that the loading screen exists. On
 * success the application is signalled ready; after 180 s without player data the state aborts and
 * recovers.
 */
using Roost;
using System.Collections;
using UnityEngine;
using Debug = Roost.Debug;

public class GameState_Load : GameState
{
    /// <summary>
    /// Upper bound, in seconds, on waiting for the local player's PlayerData: three minutes.
    /// </summary>
    const float kMaximumRemotePeerLoadTimeSeconds = 180;

    protected LoadingScreen m_loadingScreen = null;
    bool m_isLoading = true;

    public GameState_Load()
    {
    }

    /// <summary>
    /// The base state reloads the scene even when it is already the destination; a subclass
    /// returning false reloads only when the level changes.
    /// </summary>
    protected virtual bool AlwaysReloadLoadedScene
    {
        get { return true; }
    }

    public bool IsLoading
    {
        get { return m_isLoading; }
    }

    public override void Initialize( GameState previousGameState )
    {
        GameState_Load_Initialize( previousGameState );
    }

    /// <summary>
    /// Sets placeholder connecting text with a spinner on a black background; Load replaces the
    /// text once the destination level is known.
    /// </summary>
    protected void GameState_Load_InitializeUI( GameState previousGameState )
    {
        m_loadingScreen = UIManager.Instance.CreateWidget<LoadingScreen>( UIManager.Instance.PanelPrefabs.LoadingScreen,
                                                                          UIManager.Instance.LoadingScreenTransform );
        Debug.Assert( m_loadingScreen != null );

        m_loadingScreen.TitlePreface.text = "请等待";
        m_loadingScreen.Title.text = "CONNECTING";
        m_loadingScreen.Description.text = "正在建立跨大陆传输系统……";
        m_loadingScreen.Tip.text = string.Empty;
        m_loadingScreen.Spinner.SetActive( true );
        m_loadingScreen.BlackBackground.gameObject.SetActive( true );
        m_loadingScreen.ImageBackground.gameObject.SetActive( false );
    }

    protected void GameState_Load_Initialize( GameState previousGameState )
    {
        GameState_Initialize( previousGameState );

        GameState_Load_InitializeUI( previousGameState );

        m_coroutineKeeper.StartCoroutine( Load() );
    }

    public override void Update()
    {
    }

    public override void OnEndState( GameState nextState )
    {
        // The loading screen exists only after GameState_Load_InitializeUI has run, and it is
        // destroyed and cleared here when the state ends.
        Debug.Assert( m_loadingScreen != null );
        GameObject.Destroy( m_loadingScreen.gameObject );
        m_loadingScreen = null;

        base.OnEndState( nextState );
    }

    protected virtual IEnumerator Load()
    {
        bool successfullyLoaded = true;

        // Incoming messages are held while the scene changes and are resumed after the two-frame
        // wait below.
        ConnectionManager.Instance.IsRunningMessageQueue = false;

        LevelDefinition currentLevelDefinition = ApplicationManager.Instance.GetCurrentLevelDefinition();
        Debug.Assert( currentLevelDefinition != null );

        LevelDefinition destinationLevelDefinition = ConnectionManager.Instance.GetServerLevelDefinition();
        Debug.Assert( destinationLevelDefinition != null );

        UnityEngine.Debug.Log( "当前等级定义：" + currentLevelDefinition.PrettySceneName);
        UnityEngine.Debug.Log( "最终等级定义：" + destinationLevelDefinition.PrettySceneName);

        SetupLoadingScreen( destinationLevelDefinition );

        if ( AlwaysReloadLoadedScene || currentLevelDefinition != destinationLevelDefinition )
        {
            ApplicationManager.Instance.LoadLevel( destinationLevelDefinition );
        }

        // NOTE: Wait a few frames so that we don't immediately accept messages that arrive before the level is
        // guaranteed to have been destroyed, and the new one guaranteed to have been loaded.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Debug.Assert( !ConnectionManager.Instance.IsRunningMessageQueue );
        ConnectionManager.Instance.IsRunningMessageQueue = true;

        // The loop ends as soon as the local player's PlayerData exists. If the timer elapses
        // first, the flag drops, but one more frame is yielded before the loop exits.
        Timer loadTimer = new Timer( kMaximumRemotePeerLoadTimeSeconds );
        while ( successfullyLoaded && ( (ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer( PhotonNetwork.player )) == null ) )
        {
            if ( loadTimer.HasElapsed )
            {
                successfullyLoaded = false;
            }
            yield return new WaitForEndOfFrame();
        }

        // Cleared before either outcome is handled, so IsLoading reads false during recovery as
        // well.
        m_isLoading = false;

        if ( successfullyLoaded )
        {
            ApplicationManager.Instance.SignalGameLoadedAndReady();
        }
        else
        {
            yield return ApplicationManager.Instance.AbortStateAndRecover( false, true );
        }
    }

    protected void SetupLoadingScreen( LevelDefinition levelDefinition )
    {
        Debug.Assert( m_loadingScreen != null );
        Debug.Assert( levelDefinition != null );

        // A non-playable level gets only the bare prefix and blank title, description and tip. A
        // playable level shows its upper-cased chapter and name, its description and a random tip.
        m_loadingScreen.TitlePreface.text = string.Format( "载入中{0}", levelDefinition.IsPlayable? levelDefinition.Chapter.ToUpper() : string.Empty);
        m_loadingScreen.Title.text = levelDefinition.IsPlayable ? levelDefinition.PrettySceneName.ToUpper() : string.Empty;
        m_loadingScreen.Description.text = levelDefinition.IsPlayable ? levelDefinition.Description : string.Empty;
        m_loadingScreen.Tip.text = levelDefinition.IsPlayable ? GetRandomTip() : string.Empty;

        // A level's loading image replaces the black background; without one, the black background
        // is shown.
        if ( levelDefinition.LoadingImage != null )
        {
            m_loadingScreen.BlackBackground.gameObject.SetActive( false );
            m_loadingScreen.ImageBackground.gameObject.SetActive( true );
            m_loadingScreen.ImageBackground.sprite = levelDefinition.LoadingImage;
        }
        else
        {
            m_loadingScreen.ImageBackground.gameObject.SetActive( false );
            m_loadingScreen.BlackBackground.gameObject.SetActive( true );
        }
    }

    protected static string GetRandomTip()
    {
        // The array is rebuilt on every call.
        string[] tips = new string[]
        {
            "按住躲避以冲刺。",
            "在帮助菜单能找到控制图。",
            "按 'T' 交谈。团队协作和制定计划可以获得成功！",
            "砸箱子、找文物来获取额外经验。",
            "如果所有玩家都被打败，或者任务失败，游戏将回到上衣检查点。",
            "复活队友遇到麻烦了吗？当你复活倒下的玩家时，让一位队友保护你。",
            "记得打碎箱子，你会找到战利品的！",
            "归还并重新分配技能点数，试验不同的能力搭配。",
            "完成挑战，解锁强力技能。",
            "你没有足够的点数购买任一技能。好好计划！",
            "每个角色都有两个独特的被动技能。",
            "获得医疗技能，迅速复活倒下的队友。",
            "复活队友可以获得奖励经验。友谊充满魔法！",
            "你可以在半空中躲避。",
            "试着射中更多的敌人，你的队友此时也能帮忙。",
            "有些比较难对付的敌人对常规远程进攻免疫。",
            "寻找古代遗物获得奖励经验！",
            "欧布莱科是一种具有液体和固体两种性质的流体。漂亮！",
            "如果你的光环耗尽，记得在它恢复前寻找掩护。",
            "波尔特教授与普通人的观念不同，他每隔一天才给胡子打蜡。",
            "在防御控制中心的时候，努力获得完美波奖励。",
            "如果两个玩家在攻击波中打成平局，大门都会获得MVP奖励。",
        };

        // Random.Range with integer bounds excludes the upper bound, so the index always falls in
        // 0 to Length-1.
        return tips[UnityEngine.Random.Range( 0, tips.Length )];
    }
}
