/*
 * Builds the game's UI, camera, audio, input and scene objects entirely in code, out of a few
 * shared helpers. NewNode makes a RectTransform node, and NewComponent, NewText, NewImage,
 * NewButton, NewMessage and NewBar build on it. Fields are wired by name through SetField, which
 * forwards to GameContent.SetField. The Create…Prefab methods run inside EngineHost.PrefabScope
 * and return a root component for callers to keep. BuildMenuScene, BuildLevelScene, BuildLevelData
 * and BuildGameManager make objects outside any scope, so they land in whatever scene is being
 * built. CreateUIManagerPrefab builds the whole PanelDatabase first and only then its own root.
 */
using System.Reflection;
using InControl;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's views in their plainest working form, built in code: each prefab is a GameObject
/// with its script and one plain child per element the script looks up or binds. Prefabs are
/// built inside EngineHost.PrefabScope, so they are assets that Instantiate clones. No layout or
/// styling; art is blank.
/// </summary>
public static class Views
{
    // Boot prefabs

    /// <summary>
    /// The persistent UI: a Canvas with the UIManager, its layers, its sounds and alerts, and every
    /// panel and widget prefab.
    /// </summary>
    public static UIManager CreateUIManagerPrefab(GameplayDatabase database)
    {
        // Built before this method's scope opens; CreatePanelDatabase opens its own PrefabScope
        // for the panels, and the database itself is a ScriptableObject rather than a GameObject.
        PanelDatabase panelDatabase = CreatePanelDatabase(database);

        using (EngineHost.PrefabScope())
        {
            // NewNode gives the root a RectTransform, which is what makes the cast on the next
            // line valid.
            GameObject root = NewNode("UIManager", null);
            ((RectTransform)root.transform).sizeDelta = new Vector2(1920.0f, 1080.0f);
            root.AddComponent<Canvas>();
            UIManager uiManager = root.AddComponent<UIManager>();

            // The panel layer's group is UIManager.CanvasGroup (the HUD show/hide switch).
            CanvasGroup panels = NewComponent<CanvasGroup>("Panels", root.transform);
            // Sibling order under the root follows creation order: Panels, POI, Microprogression,
            // Scoreboard, Modal, LoadingScreen, then Curtain. In Unity UI a later sibling draws
            // over an earlier one, so this order also sets the layering.
            CanvasGroup poi = NewComponent<CanvasGroup>("POI", root.transform);

            // Filled by reflection: every public field of UISoundsDatabase receives the sound
            // effect named "UI_" plus that field's name. For example, a field named Click is
            // looked up as "UI_Click", so adding a field only needs a sound entry with the
            // matching name.
            UIManager.UISoundsDatabase sounds = new UIManager.UISoundsDatabase();
            // Type.GetFields() with no arguments returns public fields only, so non-public fields
            // of UISoundsDatabase are not filled by this loop.
            foreach (FieldInfo field in typeof(UIManager.UISoundsDatabase).GetFields())
            {
                field.SetValue(sounds, database.SoundEffectDatabase.Find("UI_" + field.Name));
            }

            // Only these two alert entries are set here, each found by its exact name in the
            // database's AlertMessages.
            UIManager.UIAlertDatabase alerts = new UIManager.UIAlertDatabase();
            alerts.NotEnoughSpecial = database.AlertMessages.Find("Alert_NotEnoughSpecial");
            alerts.PlayerDied = database.AlertMessages.Find("Alert_PlayerDied");

            SetField(uiManager, "m_panelDatabase", panelDatabase);
            // m_panelTransform and m_canvasGroup below both point at the same Panels node, so
            // whatever UIManager does with that group also affects every panel parented under it.
            SetField(uiManager, "m_panelTransform", panels.transform);
            SetField(uiManager, "m_poiCanvasGroup", poi);
            // Each overlay layer is a bare RectTransform node with no component of its own;
            // UIManager only receives their transforms as parents.
            SetField(uiManager, "m_microprogressionPanelTransform", NewNode("Microprogression", root.transform).transform);
            SetField(uiManager, "m_scoreboardOverlayTransform", NewNode("Scoreboard", root.transform).transform);
            SetField(uiManager, "m_modalOverlayTransform", NewNode("Modal", root.transform).transform);
            SetField(uiManager, "m_loadingScreenTransform", NewNode("LoadingScreen", root.transform).transform);
            SetField(uiManager, "m_uiSounds", sounds);
            SetField(uiManager, "m_uiAlerts", alerts);
            SetField(uiManager, "m_canvasGroup", panels);

            // Created last so it is the final sibling and draws over every other layer. It starts
            // at alpha 0, is not interactable and does not block raycasts, so it neither shows nor
            // swallows input until its alpha and flags are changed.
            CanvasGroup curtain = NewComponent<CanvasGroup>("Curtain", root.transform);
            curtain.alpha = 0.0f;
            curtain.interactable = false;
            curtain.blocksRaycasts = false;
            // A plain black Image filling the curtain; NewImage sets no size, so the image keeps
            // the RectTransform's default size.
            NewImage("Black", curtain.transform).color = Color.black;
            SetField(uiManager, "m_curtainCanvasGroup", curtain);

            return uiManager;
        }
    }

    /// <summary>
    /// Every panel and widget prefab UIManager creates.
    /// </summary>
    public static PanelDatabase CreatePanelDatabase(GameplayDatabase database)
    {
        // PanelDatabase is a ScriptableObject, so it comes from CreateInstance and sits outside
        // the scope; only the panels below are made inside it.
        PanelDatabase panels = ScriptableObject.CreateInstance<PanelDatabase>();
        panels.name = "PanelDatabase";

        using (EngineHost.PrefabScope())
        {
            // Every panel here is built with a null parent, so each is its own root inside the
            // scope rather than a child of some shared object.
            panels.RTXEndPanel = CreateRTXEndPanel();
            panels.HUDPanel = CreateHUDPanel();
            panels.Scoreboard = CreateScoreboard();
            panels.LoadingScreen = CreateLoadingScreen();
            panels.MainMenuScreen = CreateMainMenuPanel();
            // The return-to-menu screen reuses the generic message builder: a panel of type T with
            // a single Text child holding the message.
            panels.ReturnToShellScreen = CreateMessagePanel<ReturnToShellPanel>("ReturnToShellPanel", "正在返回主菜单");
            panels.GenericSelectionPanel = CreateGenericSelectionPanel();
            panels.PrestigeDetailsBox = CreatePrestigeDetailsBox();
            panels.PrestigeAwardPanel = CreatePrestigeAwardPanel();
            panels.SettingsPanel = CreateSettingsPanel();
            panels.HelpPanel = CreateHelpPanel();
            panels.YesNoPrompt = CreateYesNoPrompt();
            panels.MicroprogressionOverlay = CreateMicroprogressionOverlay();
            panels.MicroprogressionNode = CreateMicroprogressionNode();
            // MicroprogressionHeader and SubtitleMessage are bare Texts with no panel script, so
            // their text is the only thing they carry.
            panels.MicroprogressionHeader = NewText("MicroprogressionHeader", null);
            panels.TitleMessage = CreateTitleMessage();
            panels.CharacterMessage = CreateCharacterMessage();
            // AlertMessage and AwardMessage go through NewTransientText, which hands
            // GameContent.RemoveAfter lifetimes of 4 and 3 seconds respectively.
            panels.AlertMessage = NewTransientText("AlertMessage", 4.0f);
            panels.POI = CreatePOI();
            panels.AwardMessage = NewTransientText("AwardMessage", 3.0f);
            panels.SubtitleMessage = NewText("SubtitleMessage", null);
            panels.ReticulePOITarget = CreateReticulePOITarget();
            // The shell chat is built with its input visible and interactable, unlike the HUD
            // chat, which passes false.
            panels.Chat = NewChatBox("Chat", null, true);
            // Both roster prefabs come from the same builder and differ only in their root name.
            panels.TeamRoster = CreateTeamRoster("TeamRoster");
            panels.CharacterSelectionTeamRoster = CreateTeamRoster("CharacterSelectionTeamRoster");
            panels.CharacterSelection = CreateCharacterSelection();
            panels.ChapterInfo = CreateChapterInfo();
            // Credits is the only panel that needs the gameplay database, which it uses to look up
            // the credits music.
            panels.Credits = CreateCredits(database);
        }

        return panels;
    }

    /// <summary>
    /// The persistent world-space canvas and its widget prefabs (nameplates, indicators, enemy
    /// health bar, world messages).
    /// </summary>
    public static WorldUI CreateWorldUIPrefab()
    {
        using (EngineHost.PrefabScope())
        {
            GameObject root = NewNode("WorldUI", null);
            root.AddComponent<Canvas>();
            WorldUI worldUI = root.AddComponent<WorldUI>();
            // The CanvasGroup sits on the root, so it covers every widget placed under the World
            // and EnemyBars nodes.
            worldUI.CanvasGroup = root.AddComponent<CanvasGroup>();
            worldUI.WorldUITransform = NewNode("World", root.transform).transform;
            worldUI.EnemyBarTransform = NewNode("EnemyBars", root.transform).transform;

            worldUI.EnemyHealthBarPrefab = CreateEnemyHealthBar();
            // The nameplate starts with empty text; the indicators below are labelled with fixed
            // strings.
            worldUI.PlayerNameplate = CreateWorldWidget("PlayerNameplate", string.Empty);
            worldUI.ReviveIndicatorPrefab = CreateWorldWidget("ReviveIndicator", "复活");
            worldUI.EnemyAttackIndicator = CreateWorldWidget("EnemyAttackIndicator", "!");
            worldUI.EnemyAttackIndicatorNoCounter = CreateWorldWidget("EnemyAttackIndicatorNoCounter", "!!");
            worldUI.StunnedIndicator = CreateWorldWidget("StunnedIndicator", "眩晕");
            worldUI.CounterIndicator = CreateWorldWidget("CounterIndicator", "反击");
            worldUI.TeamAttackSetupIndicator = CreateWorldWidget("TeamAttackSetupIndicator", "团队攻击准备");
            worldUI.TeamAttackButtonIndicator = CreateWorldWidget("TeamAttackButtonIndicator", "攻击");
            worldUI.TeamAttackIndicator = CreateWorldWidget("TeamAttackIndicator", "团队攻击");
            worldUI.OwnershipIndicator = CreateWorldWidget("OwnershipIndicator", "▼");
            worldUI.WorldSpaceMessagePrefab = NewTransientText("WorldSpaceMessage", 2.0f);
            // Made with a plain GameObject rather than NewNode, so this prefab has an ordinary
            // Transform instead of a RectTransform.
            worldUI.StunnedIndicatorPrefab = new GameObject("StunnedEffect").transform;

            return worldUI;
        }
    }

    /// <summary>
    /// The persistent music player with a plain mixer: a music group and the two snapshots.
    /// </summary>
    public static MusicManager CreateMusicManagerPrefab()
    {
        using (EngineHost.PrefabScope())
        {
            MusicManager musicManager = new GameObject("MusicManager").AddComponent<MusicManager>();
            // The mixer, the music group and both snapshots are linked only by setting each one's
            // audioMixer to the same mixer instance.
            AudioMixer mixer = new AudioMixer();
            mixer.name = "Master";
            AudioMixerGroup musicGroup = new AudioMixerGroup();
            musicGroup.name = "Music";
            musicGroup.audioMixer = mixer;
            AudioMixerSnapshot normal = new AudioMixerSnapshot();
            normal.name = "Normal";
            normal.audioMixer = mixer;
            AudioMixerSnapshot inGameUI = new AudioMixerSnapshot();
            inGameUI.name = "InGameUI";
            inGameUI.audioMixer = mixer;

            SetField(musicManager, "m_masterMixer", mixer);
            SetField(musicManager, "m_musicMixerGroup", musicGroup);
            SetField(musicManager, "m_snapshotNormal", normal);
            SetField(musicManager, "m_snapshotInGameUI", inGameUI);
            return musicManager;
        }
    }

    /// <summary>
    /// Puts an EventSystem, the InControl input module and the action adapter on one object, so
    /// they are cloned together.
    /// </summary>
    public static EventSystem CreateEventSystemPrefab()
    {
        using (EngineHost.PrefabScope())
        {
            GameObject root = new GameObject("EventSystem");
            EventSystem eventSystem = root.AddComponent<EventSystem>();
            root.AddComponent<InControlInputModule>();
            root.AddComponent<InputModuleActionAdapter>();
            return eventSystem;
        }
    }

    /// <summary>
    /// A bare object that carries only the ConnectionManager script.
    /// </summary>
    public static ConnectionManager CreateConnectionManagerPrefab()
    {
        using (EngineHost.PrefabScope())
        {
            return new GameObject("ConnectionManager").AddComponent<ConnectionManager>();
        }
    }

    /// <summary>
    /// The player camera: an RWBYCamera pivot with one boom per framing and the MainCamera child
    /// that carries the image effects.
    /// </summary>
    public static RWBYCamera CreatePlayerCameraPrefab()
    {
        using (EngineHost.PrefabScope())
        {
            GameObject root = new GameObject("PlayerCamera");
            RWBYCamera playerCamera = root.AddComponent<RWBYCamera>();

            // The child camera is tagged MainCamera, which is the tag Unity's Camera.main looks
            // up. The AudioListener and the image effects live on that child, not on the pivot.
            GameObject cameraObject = new GameObject("Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.transform.SetParent(root.transform, false);
            cameraObject.AddComponent<AudioListener>();
            SetField(playerCamera, "m_camera", cameraObject.AddComponent<Camera>());
            SetField(playerCamera, "m_bloom", cameraObject.AddComponent<FastBloom>());
            SetField(playerCamera, "m_ssao", cameraObject.AddComponent<SSAOPro>());
            SetField(playerCamera, "m_depthOfField", cameraObject.AddComponent<DepthOfFieldScatter>());

            // Each framing places the camera on its own boom behind and above the pivot.
            string[] framings = { "m_stationaryCameraData", "m_exploreCameraData", "m_minorCombatCameraData", "m_combatCameraData", "m_lockedOnCameraData" };
            // Each index makes one boom at y = 2 + 0.5i and z = -5 - i. Stationary gets (0, 2,
            // -5), explore (0, 2.5, -6), minor combat (0, 3, -7), combat (0, 3.5, -8) and
            // locked-on (0, 4, -9). Each boom is pitched 10 degrees about X, matching
            // RestingPitchDegrees, so reordering the array changes which field gets which boom.
            for (int i = 0; i < framings.Length; ++i)
            {
                GameObject boom = new GameObject("Boom" + i);
                boom.transform.SetParent(root.transform, false);
                boom.transform.localPosition = new Vector3(0.0f, 2.0f + i * 0.5f, -5.0f - i);
                boom.transform.localRotation = Quaternion.Euler(10.0f, 0.0f, 0.0f);

                RWBYCamera.CameraData data = new RWBYCamera.CameraData();
                data.Boom = boom.transform;
                data.RestingPitchDegrees = 10.0f;
                SetField(playerCamera, framings[i], data);
            }

            // Every transition gets its own TransitionData and curve instance, all with 0.5 s and
            // a curve going from value 0 at time 0 to value 1 at time 1.
            string[] transitions = { "m_stationaryToExplore", "m_stationaryToCombat", "m_exploreToStationary", "m_exploreToCombat", "m_combatToStationary", "m_combatToExplore", "m_beginLockOn", "m_endLockOn" };
            foreach (string transition in transitions)
            {
                RWBYCamera.TransitionData data = new RWBYCamera.TransitionData();
                data.DurationSeconds = 0.5f;
                data.Curve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
                SetField(playerCamera, transition, data);
            }

            // The mask has only the Terrain layer's bit set; if Terrain were layer 8, the mask
            // would be 1 << 8 = 256.
            SetField(playerCamera, "m_layerMask", (LayerMask)(1 << LayerMask.NameToLayer("Terrain")));

            return playerCamera;
        }
    }

    public static DebugUI CreateDebugUIPrefab()
    {
        using (EngineHost.PrefabScope())
        {
            // DebugUI's fields are set by the names Watermark, Version and AdditionalInfo, without
            // the m_ prefix the other scripts use.
            GameObject root = NewNode("DebugUI", null);
            root.AddComponent<Canvas>();
            DebugUI debugUI = root.AddComponent<DebugUI>();
            SetField(debugUI, "Watermark", NewText("Watermark", root.transform));
            SetField(debugUI, "Version", NewText("Version", root.transform));
            SetField(debugUI, "AdditionalInfo", NewText("AdditionalInfo", root.transform));
            return debugUI;
        }
    }

    // Scenes

    /// <summary>
    /// Builds the live objects of the menu scene; call it inside a scene build so Awake runs after
    /// everything is wired.
    /// </summary>
    public static void BuildMenuScene()
    {
        // The menu gets its own level data and a GameManager, with a freshly created FXManager
        // prefab handed in.
        BuildLevelData("MenuLevelData");
        BuildGameManager(CreateFXManagerPrefab());
    }

    /// <summary>
    /// Builds the plain form of a playable level's scene: its placement data, its GameManager and a
    /// floor to stand on. A level's content (enemies, challenges, pickups, doors) is placed by
    /// whoever builds one over it.
    /// </summary>
    public static LevelData BuildLevelScene(string sceneName)
    {
        // The level data object's name is the scene name plus "LevelData"; for example, "Forest"
        // becomes "ForestLevelData".
        LevelData levelData = BuildLevelData(sceneName + "LevelData");
        BuildGameManager(CreateFXManagerPrefab());

        // A 200 x 1 x 200 box centred at y = -0.5, so its top face lies at y = 0, where
        // BuildLevelData puts the player spawns.
        BoxCollider floor = new GameObject("Floor").AddComponent<BoxCollider>();
        floor.center = new Vector3(0.0f, -0.5f, 0.0f);
        floor.size = new Vector3(200.0f, 1.0f, 200.0f);
        return levelData;
    }

    /// <summary>
    /// A level's placement data: camera anchors, one checkpoint with four player spawns, a default,
    /// debug and enemy spawn point, all at plain positions around the origin.
    /// </summary>
    public static LevelData BuildLevelData(string name)
    {
        // No PrefabScope here, so the root and all its points are live objects in the scene being
        // built. NewPoint gives them plain Transforms, not RectTransforms.
        GameObject root = new GameObject(name);
        LevelData levelData = root.AddComponent<LevelData>();

        // The start anchor sits 10 m back and 3 m up and is pitched 10 degrees; the main anchor
        // below is 6 m back and keeps the identity rotation.
        Transform cameraStart = NewPoint("CameraStart", root.transform, new Vector3(0.0f, 3.0f, -10.0f));
        cameraStart.localRotation = Quaternion.Euler(10.0f, 0.0f, 0.0f);
        SetField(levelData, "m_cameraTransformStart", cameraStart);
        SetField(levelData, "m_cameraTransformMain", NewPoint("CameraMain", root.transform, new Vector3(0.0f, 3.0f, -6.0f)));
        SetField(levelData, "m_defaultPlayerSpawnPoint", NewPoint("DefaultSpawn", root.transform, Vector3.zero));
        SetField(levelData, "m_debugSpawnPoint", NewPoint("DebugSpawn", root.transform, Vector3.zero));
        SetField(levelData, "m_enemySpawnPoints", new[] { NewPoint("EnemySpawn", root.transform, new Vector3(0.0f, 0.0f, 15.0f)) });

        // The loop relies on SpawnPoints allocating PlayerSpawnPoints itself; the array length
        // comes from that type, not from this method.
        LevelData.SpawnPoints checkpoint = new LevelData.SpawnPoints();
        for (int i = 0; i < checkpoint.PlayerSpawnPoints.Length; ++i)
        {
            // Positions follow x = 2i - 3: with four slots that gives -3, -1, 1 and 3, spaced 2 m
            // apart and centred on the origin.
            checkpoint.PlayerSpawnPoints[i] = NewPoint("PlayerSpawn" + i, root.transform, new Vector3(i * 2.0f - 3.0f, 0.0f, 0.0f));
        }
        SetField(levelData, "m_checkpointSpawnPoints", new[] { checkpoint });

        return levelData;
    }

    /// <summary>
    /// The per-scene GameManager with its PhotonView and FXManager prefab.
    /// </summary>
    public static GameManager BuildGameManager(FXManager fxManagerPrefab)
    {
        // A live scene object, not a prefab. The PhotonView on the same object is also stored in
        // m_photonView, so both components share one root.
        GameObject root = new GameObject("GameManager");
        PhotonView photonView = root.AddComponent<PhotonView>();
        GameManager gameManager = root.AddComponent<GameManager>();
        GameManager.Prefabs prefabs = new GameManager.Prefabs();
        prefabs.FXManager = fxManagerPrefab;
        SetField(gameManager, "m_prefabs", prefabs);
        SetField(gameManager, "m_photonView", photonView);
        return gameManager;
    }

    /// <summary>
    /// Each call makes a new prefab, so the menu scene and every level scene get their own
    /// FXManager prefab rather than sharing one.
    /// </summary>
    public static FXManager CreateFXManagerPrefab()
    {
        using (EngineHost.PrefabScope())
        {
            return new GameObject("FXManager").AddComponent<FXManager>();
        }
    }

    // Panels

    static RTXEndPanel CreateRTXEndPanel()
    {
        // The background fills the panel with black. SkipHint starts inactive because NewMessage
        // deactivates it, and VoteText is switched off by hand.
        RTXEndPanel panel = NewComponent<RTXEndPanel>("RTXEndPanel", null);
        NewImage("Background", panel.transform).color = Color.black;
        panel.SkipHint = NewMessage("SkipHint", panel.transform, "按跳跃键投票跳过");
        panel.VoteText = NewText("VoteText", panel.transform);
        panel.VoteText.gameObject.SetActive(false);
        return panel;
    }

    static HUDPanel CreateHUDPanel()
    {
        // The HUD holds four player entries in all: the local player plus three teammate slots.
        HUDPanel hud = NewComponent<HUDPanel>("HUDPanel", null);
        Transform t = hud.transform;

        hud.PlayerWidget = NewPlayerEntry("Player", t);
        hud.TeammateWidgets = new LobbyPlayerEntry[3];
        for (int i = 0; i < hud.TeammateWidgets.Length; ++i)
        {
            hud.TeammateWidgets[i] = NewPlayerEntry("Teammate" + i, t);
        }

        hud.SpecialBarMain = NewBar("SpecialBar", t);
        // There are three shield bars and four special bars, plus the separate main special bar
        // above.
        hud.PlayerShieldbars = new[] { NewBar("ShieldBar0", t), NewBar("ShieldBar1", t), NewBar("ShieldBar2", t) };
        hud.SpecialBars = new[] { NewBar("SpecialBar0", t), NewBar("SpecialBar1", t), NewBar("SpecialBar2", t), NewBar("SpecialBar3", t) };

        hud.Ability = NewNode("Ability", t);
        hud.AbilityLabel = NewText("Label", hud.Ability.transform);
        // The controller and keyboard hints are both NewMessage nodes, so both start inactive; the
        // HUD script has to switch on whichever one applies.
        hud.AbilityLabelController = NewMessage("Controller", hud.Ability.transform, "Y");
        hud.AbilityLabelKeyboard = NewMessage("Keyboard", hud.Ability.transform, "F+G");

        hud.Hitchain = NewNode("Hitchain", t);
        hud.HitchainBar = NewBar("HitchainBar", hud.Hitchain.transform);
        hud.HitchainLabel = NewText("Label", hud.Hitchain.transform);

        // The payload progress is a Scrollbar, not a UIBar, and the whole payload group starts
        // inactive, like the timer, objective bar and revive groups below.
        hud.PayloadWidgets = NewNode("Payload", t);
        hud.PayloadBar = NewScrollbar("Bar", hud.PayloadWidgets.transform);
        hud.PayloadLabel = NewText("Label", hud.PayloadWidgets.transform);
        hud.PayloadWidgets.SetActive(false);

        hud.TimerWidgets = NewNode("Timer", t);
        hud.TimerLabel = NewText("Label", hud.TimerWidgets.transform);
        hud.TimerWidgets.SetActive(false);

        hud.ObjectiveWidget = NewNode("Objective", t);
        hud.ObjectiveInfo = NewText("Info", hud.ObjectiveWidget.transform);
        hud.WaveInfo = NewText("Wave", hud.ObjectiveWidget.transform);
        hud.EnemyCountInfo = NewText("EnemyCount", hud.ObjectiveWidget.transform);
        hud.ObjectiveBarWidgets = NewNode("ObjectiveBar", hud.ObjectiveWidget.transform);
        hud.ObjectiveBar = NewBar("ObjectiveBar", hud.ObjectiveBarWidgets.transform);
        hud.ObjectiveBarLabel = NewText("Label", hud.ObjectiveBarWidgets.transform);
        hud.ObjectiveBarWidgets.SetActive(false);

        hud.ExperienceWidget = NewNode("Experience", t);
        hud.ExperienceBar = NewBar("ExperienceBar", hud.ExperienceWidget.transform);
        hud.ExperienceLabel = NewText("Label", hud.ExperienceWidget.transform);
        hud.NewSkillsAvailable = NewMessage("NewSkills", t, "有可用的技能点");

        hud.AwardTransforms = new[] { NewNode("Award0", t).transform, NewNode("Award1", t).transform, NewNode("Award2", t).transform };
        hud.TitleMessageTransform = NewNode("TitleMessage", t).transform;
        hud.CharacterMessageTransform = NewNode("CharacterMessage", t).transform;
        hud.TopAlertMessageTransform = NewNode("TopAlert", t).transform;
        hud.BottomAlertMessageTransform = NewNode("BottomAlert", t).transform;
        hud.POITransform = NewNode("POI", t).transform;
        hud.SubtitleMessageTransform = NewNode("Subtitle", t).transform;

        hud.DamagedVignette = NewImage("DamagedVignette", t);
        hud.DamagedVignette.color = new Color(1.0f, 0.0f, 0.0f, 0.5f);
        hud.DamagedVignette.gameObject.SetActive(false);
        hud.LowHealthVignette = NewImage("LowHealthVignette", t);
        hud.LowHealthVignette.gameObject.SetActive(false);
        // RespawnCountdown is a child of the knocked-out message, so it is hidden and shown along
        // with that message, which starts inactive.
        hud.KOdMessaage = NewMessage("KnockedOut", t, "你倒下了");
        hud.RespawnCountdown = NewText("RespawnCountdown", hud.KOdMessaage.transform);

        // Center sits under the 200 x 200 Mask, so whatever is placed there is clipped. The 230 x
        // 230 Border is the mask's sibling, so it is not clipped and reaches 15 units past the
        // mask on each side.
        Minimap minimap = NewComponent<Minimap>("Minimap", t);
        minimap.Mask = NewComponent<Mask>("Mask", minimap.transform);
        minimap.Mask.rectTransform.sizeDelta = new Vector2(200.0f, 200.0f);
        minimap.Center = NewNode("Center", minimap.Mask.transform).transform;
        minimap.Border = (RectTransform)NewNode("Border", minimap.transform).transform;
        minimap.Border.sizeDelta = new Vector2(230.0f, 230.0f);
        hud.Minimap = minimap;

        hud.ReviveWidget = NewNode("Revive", t);
        hud.ReviveBar = NewBar("ReviveBar", hud.ReviveWidget.transform);
        hud.ReviveLabel = NewText("Label", hud.ReviveWidget.transform);
        hud.ReviveWidget.SetActive(false);

        hud.ChatBox = NewChatBox("Chat", t, false);
        // Only these four objects are listed; teammate entries, bars and the chat box are left out
        // of this array.
        hud.NonCutsceneWidgets = new[] { hud.PlayerWidget.gameObject, hud.ObjectiveWidget, hud.ExperienceWidget, minimap.gameObject };

        // The cutscene black layer starts both transparent and inactive, so showing it needs the
        // object activated as well as its alpha raised.
        hud.CutsceneBlackBackground = NewComponent<CanvasGroup>("CutsceneBlack", t);
        hud.CutsceneBlackBackground.alpha = 0.0f;
        NewImage("Black", hud.CutsceneBlackBackground.transform).color = Color.black;
        hud.CutsceneBlackBackground.gameObject.SetActive(false);

        return hud;
    }

    static Scoreboard CreateScoreboard()
    {
        Scoreboard scoreboard = NewComponent<Scoreboard>("Scoreboard", null);
        Transform t = scoreboard.transform;
        scoreboard.Background = NewImage("Background", t).gameObject;
        scoreboard.Header = NewScoreboardEntry("Header", t);
        // The header reuses the row builder and puts the column titles into the row's Text fields.
        scoreboard.Header.TotalScore.text = "总分";
        scoreboard.Header.Teamwork.text = "团队";
        scoreboard.Header.Kills.text = "击杀";
        scoreboard.Header.Assists.text = "助攻";
        scoreboard.Header.Deaths.text = "死亡";

        // Both arrays are sized by GameData.maxPlayers. The loop creates a player entry and a
        // score row for each index in turn, so siblings alternate Player0, Row0, Player1, Row1 and
        // so on.
        scoreboard.ScoreboardEntries = new ScoreboardEntry[GameData.maxPlayers];
        scoreboard.PlayerEntries = new LobbyPlayerEntry[GameData.maxPlayers];
        for (int i = 0; i < GameData.maxPlayers; ++i)
        {
            scoreboard.PlayerEntries[i] = NewPlayerEntry("Player" + i, t);
            scoreboard.ScoreboardEntries[i] = NewScoreboardEntry("Row" + i, t);
        }
        return scoreboard;
    }

    static LoadingScreen CreateLoadingScreen()
    {
        LoadingScreen screen = NewComponent<LoadingScreen>("LoadingScreen", null);
        Transform t = screen.transform;
        screen.BlackBackground = NewImage("BlackBackground", t).transform;
        screen.ImageBackground = NewImage("ImageBackground", t);
        // The logo's placeholder sprite carries the logo's name, so the printed UI shows it.
        Image logo = NewImage("Logo", t);
        // A blank sprite is assigned, and its name is then set on the line after.
        logo.sprite = GameContent.CreateBlankSprite();
        logo.sprite.name = "Logo";
        screen.Logo = logo.transform;
        screen.Header = NewNode("Header", t);
        screen.TitlePreface = NewText("TitlePreface", screen.Header.transform);
        screen.Title = NewText("Title", screen.Header.transform);
        screen.Description = NewText("Description", t);
        screen.Tip = NewText("Tip", t);
        screen.Spinner = NewMessage("Spinner", t, "载入中…");
        // NewMessage leaves every message inactive, so the spinner is switched back on here to
        // show from the start.
        screen.Spinner.SetActive(true);
        return screen;
    }

    static MainMenuPanel CreateMainMenuPanel()
    {
        MainMenuPanel panel = NewComponent<MainMenuPanel>("MainMenuPanel", null);
        Transform t = panel.transform;
        panel.PlayOnlineButton = NewButton("PlayOnline", t, "在线游戏");
        panel.PlayOfflineButton = NewButton("PlayOffline", t, "离线游戏");
        panel.PrestigeButton = NewButton("Prestige", t, "声望");
        panel.OptionsButton = NewButton("Options", t, "设置");
        panel.CreditsButton = NewButton("Credits", t, "制作人员");
        panel.ExitButton = NewButton("Exit", t, "退出游戏");
        panel.VersionText = NewText("Version", t);
        // Keyboard or controller focus starts on the online button.
        panel.FirstSelected = panel.PlayOnlineButton;
        return panel;
    }

    static T CreateMessagePanel<T>(string name, string message) where T : Panel
    {
        T panel = NewComponent<T>(name, null);
        // The message Text is not stored in any field; it exists only as the panel's child.
        NewText("Message", panel.transform, message);
        return panel;
    }

    /// <summary>
    /// Title, back button, description bar and a pool of inactive items that
    /// AllocateGenericSelectionItem hands out in order; each item's button writes its
    /// description into the bar.
    /// </summary>
    static GenericSelectionPanel CreateGenericSelectionPanel()
    {
        // The pool size is fixed at eight items, all built up front.
        const int kItemCount = 8;

        GenericSelectionPanel panel = NewComponent<GenericSelectionPanel>("GenericSelectionPanel", null);
        Transform t = panel.transform;
        panel.TitlePrefaceLabel = NewText("TitlePreface", t);
        panel.TitleLabel = NewText("Title", t);
        panel.DescriptionBar = NewNode("DescriptionBar", t);
        Text description = NewText("Description", panel.DescriptionBar.transform);

        panel.SelectionItems = new GenericSelectionItem[kItemCount];
        for (int i = 0; i < kItemCount; ++i)
        {
            ShellUIButton button = NewButton("Item" + i, t, string.Empty);
            // All eight buttons get the same description Text, so whichever item writes last is
            // what the bar shows.
            SetField(button, "m_descriptionText", description);
            GenericSelectionItem item = button.gameObject.AddComponent<GenericSelectionItem>();
            item.Button = button;
            // The button's only Text is the Label child that NewButton made, so this finds that
            // child. Passing true also searches inactive objects.
            item.Label = button.GetComponentInChildren<Text>(true);
            // Each item is deactivated after it is wired, so the pool starts with nothing visible.
            item.gameObject.SetActive(false);
            panel.SelectionItems[i] = item;
        }

        // Created after the items, so Back is the last child of the panel.
        panel.BackButton = NewButton("Back", t, "返回");
        return panel;
    }

    static PrestigeDetailsBox CreatePrestigeDetailsBox()
    {
        PrestigeDetailsBox box = NewComponent<PrestigeDetailsBox>("PrestigeDetailsBox", null);
        box.DetailsLabel = NewText("Details", box.transform);
        box.ProgressLabel = NewText("Progress", box.transform);
        return box;
    }

    static PrestigeAwardPanel CreatePrestigeAwardPanel()
    {
        PrestigeAwardPanel panel = NewComponent<PrestigeAwardPanel>("PrestigeAwardPanel", null);
        panel.PrestigeIcon = NewImage("Icon", panel.transform);
        panel.Description = NewText("Description", panel.transform);
        panel.OKButton = NewButton("OK", panel.transform, "确定");
        panel.FirstSelected = panel.OKButton;
        return panel;
    }

    /// <summary>
    /// One row per setting: a button with its label and, as its child, the control holding the
    /// value.
    /// </summary>
    static SettingsPanel CreateSettingsPanel()
    {
        SettingsPanel panel = NewComponent<SettingsPanel>("SettingsPanel", null);
        Transform t = panel.transform;

        panel.ChatButton = NewButton("Chat", t, "聊天");
        // Each value control is a child named "Toggle" or "Scrollbar" under its row button, so the
        // control moves and hides with its row.
        panel.ChatToggle = NewComponent<Toggle>("Toggle", panel.ChatButton.transform);
        panel.ResetProfileButton = NewButton("ResetProfile", t, "重置挑战进度");
        panel.RevertToDefaultsButton = NewButton("RevertToDefaults", t, "恢复默认设置");

        panel.InvertCameraButton = NewButton("InvertCamera", t, "反转镜头");
        panel.InvertCameraToggle = NewComponent<Toggle>("Toggle", panel.InvertCameraButton.transform);
        panel.MouseSensitivityButton = NewButton("MouseSensitivity", t, "鼠标灵敏度");
        panel.MouseSensitivityScrollbar = NewScrollbar("Scrollbar", panel.MouseSensitivityButton.transform);
        panel.AnalogSensitivityButton = NewButton("AnalogSensitivity", t, "摇杆灵敏度");
        panel.AnalogSensitivityScrollbar = NewScrollbar("Scrollbar", panel.AnalogSensitivityButton.transform);

        panel.SubtitlesButton = NewButton("Subtitles", t, "字幕");
        panel.SubtitlesToggle = NewComponent<Toggle>("Toggle", panel.SubtitlesButton.transform);
        panel.MusicVolumeButton = NewButton("MusicVolume", t, "音乐音量");
        panel.MusicVolumeScrollbar = NewScrollbar("Scrollbar", panel.MusicVolumeButton.transform);
        panel.VoiceVolumeButton = NewButton("VoiceVolume", t, "语音音量");
        panel.VoiceVolumeScrollbar = NewScrollbar("Scrollbar", panel.VoiceVolumeButton.transform);
        panel.SFXVolumeButton = NewButton("SFXVolume", t, "音效音量");
        panel.SFXVolumeScrollbar = NewScrollbar("Scrollbar", panel.SFXVolumeButton.transform);

        panel.ApplyGraphicsButton = NewButton("ApplyGraphics", t, "应用视频设置");
        panel.FullscreenButton = NewButton("Fullscreen", t, "全屏");
        panel.FullscreenToggle = NewComponent<Toggle>("Toggle", panel.FullscreenButton.transform);
        // The quality and resolution buttons are labelled by the texts the controller fills in.
        panel.QualityButton = NewButton("Quality", t, string.Empty);
        // Passing true to GetComponentInChildren finds the empty label even on an inactive object;
        // it is the same Text that NewButton created for this button.
        panel.QualityLabel = panel.QualityButton.GetComponentInChildren<Text>(true);
        panel.ResolutionButton = NewButton("Resolution", t, string.Empty);
        panel.ResolutionText = panel.ResolutionButton.GetComponentInChildren<Text>(true);
        panel.SSAOButton = NewButton("SSAO", t, "环境光遮蔽");
        panel.SSAOToggle = NewComponent<Toggle>("Toggle", panel.SSAOButton.transform);
        panel.BloomButton = NewButton("Bloom", t, "泛光");
        panel.BloomToggle = NewComponent<Toggle>("Toggle", panel.BloomButton.transform);

        panel.BackButton = NewButton("Back", t, "返回");
        panel.FirstSelected = panel.ChatButton;

        // The row buttons take the keyboard; their toggles and bars follow them and are left out of
        // navigation.
        foreach (Selectable control in panel.GetComponentsInChildren<Selectable>(true))
        {
            if (control is Button)
            {
                continue;
            }
            Navigation navigation = control.navigation;
            navigation.mode = Navigation.Mode.None;
            control.navigation = navigation;
        }
        return panel;
    }

    static Panel CreateHelpPanel()
    {
        Panel panel = NewComponent<Panel>("HelpPanel", null);
        // The help screen uses the base Panel type and holds only fixed text.
        NewText("Title", panel.transform, "帮助");
        NewText("Controls", panel.transform, "移动、跳跃、轻攻击、重攻击（按住蓄力）、射击、反击与闪避。\n灵光满时可以使用特殊技能。\n在倒下的队友身边按住互动键即可复活队友。");
        return panel;
    }

    /// <summary>
    /// The No button is selected first, so a stray confirm never accepts and the single-button
    /// modes (which hide Yes) start on a visible button.
    /// </summary>
    static YesNoPrompt CreateYesNoPrompt()
    {
        // The spinner and the spacer both start inactive.
        YesNoPrompt prompt = NewComponent<YesNoPrompt>("YesNoPrompt", null);
        Transform t = prompt.transform;
        prompt.Title = NewText("Title", t);
        prompt.Description = NewText("Description", t);
        prompt.YesButton = NewButton("Yes", t, "是");
        // The Yes and No label Texts are kept so their wording can be changed without looking them
        // up again.
        prompt.YesButtonText = prompt.YesButton.GetComponentInChildren<Text>(true);
        prompt.NoButton = NewButton("No", t, "否");
        prompt.NoButtonText = prompt.NoButton.GetComponentInChildren<Text>(true);
        prompt.Spinner = NewMessage("Spinner", t, "请稍候…");
        prompt.Spinner.SetActive(false);
        prompt.Spacer = NewNode("Spacer", t);
        prompt.Spacer.SetActive(false);
        prompt.FirstSelected = prompt.NoButton;
        return prompt;
    }

    /// <summary>
    /// Four columns of 5 x 3 node slots (slot index = Y * 5 + X), plus the skill and challenge info
    /// boxes.
    /// </summary>
    static MicroprogressionOverlay CreateMicroprogressionOverlay()
    {
        // Four columns, each with 5 x 3 = 15 slots; for example, the node at X = 2, Y = 1 goes in
        // slot 1 * 5 + 2 = 7, which is the node named Slot7.
        const int kColumns = 4;
        const int kColumnWidth = 5;
        const int kRows = 3;

        MicroprogressionOverlay overlay = NewComponent<MicroprogressionOverlay>("MicroprogressionOverlay", null);
        Transform t = overlay.transform;
        overlay.CharacterNameLabel = NewText("CharacterName", t);
        overlay.CharacterLevelLabel = NewText("CharacterLevel", t);
        overlay.SkillPointLabel = NewText("SkillPoints", t);

        overlay.Columns = new MicroprogressionColumn[kColumns];
        for (int c = 0; c < kColumns; ++c)
        {
            MicroprogressionColumn column = NewComponent<MicroprogressionColumn>("Column" + c, t);
            column.Title = NewText("Title", column.transform);
            column.TitleBar = NewNode("TitleBar", column.transform);
            column.FooterTransform = (RectTransform)NewNode("Footer", column.transform).transform;
            // Each column gets two border nodes, left and right.
            column.BorderBars = new[] { NewNode("BorderLeft", column.transform), NewNode("BorderRight", column.transform) };
            column.NodeTransforms = new Transform[kColumnWidth * kRows];
            for (int i = 0; i < column.NodeTransforms.Length; ++i)
            {
                column.NodeTransforms[i] = NewNode("Slot" + i, column.transform).transform;
            }
            overlay.Columns[c] = column;
        }

        overlay.SkillInfo = (RectTransform)NewNode("SkillInfo", t).transform;
        // The info labels hang under the RectTransform stored in SkillInfo, so hiding that node
        // hides its name, cost, description and acquire hint.
        overlay.SkillNameLabel = NewText("Name", overlay.SkillInfo);
        overlay.SkillCostLabel = NewText("Cost", overlay.SkillInfo);
        overlay.SkillDescriptionLabel = NewText("Description", overlay.SkillInfo);
        overlay.AcquireSkill = NewMessage("Acquire", overlay.SkillInfo, "按确认键获得");

        overlay.ChallengeInfoWidgets = (RectTransform)NewNode("ChallengeInfo", t).transform;
        overlay.ChallengeTitle = NewText("Title", overlay.ChallengeInfoWidgets);
        overlay.ChallengeDescription = NewText("Description", overlay.ChallengeInfoWidgets);
        overlay.ChallengeProgress = NewText("Progress", overlay.ChallengeInfoWidgets);
        return overlay;
    }

    static MicroprogressionNode CreateMicroprogressionNode()
    {
        // The root carries a CanvasGroup, an Animation and the node script together; the first two
        // are handed to the node through m_canvasGroup and m_animation.
        GameObject root = NewNode("MicroprogressionNode", null);
        CanvasGroup canvasGroup = root.AddComponent<CanvasGroup>();
        Animation animation = root.AddComponent<Animation>();
        MicroprogressionNode node = root.AddComponent<MicroprogressionNode>();
        Transform t = root.transform;

        SetField(node, "m_animation", animation);
        SetField(node, "m_canvasGroup", canvasGroup);
        SetField(node, "m_equippedBackgroundOn", NewImage("EquippedBackgroundOn", t));
        SetField(node, "m_equippedBackgroundOff", NewImage("EquippedBackgroundOff", t));
        SetField(node, "m_unequippedBackgroundOn", NewImage("UnequippedBackgroundOn", t));
        SetField(node, "m_unequippedBackgroundOff", NewImage("UnequippedBackgroundOff", t));
        SetField(node, "m_unavailableBackground", NewImage("UnavailableBackground", t));
        SetField(node, "m_equippedIcon", NewImage("EquippedIcon", t));
        SetField(node, "m_unequippedIconOn", NewImage("UnequippedIconOn", t));
        SetField(node, "m_unequippedIconOff", NewImage("UnequippedIconOff", t));

        // The lock and cost groups are GameObjects with their labels as children, so switching a
        // group off also hides its labels.
        GameObject lockObject = NewNode("Lock", t);
        SetField(node, "m_lock", lockObject);
        SetField(node, "m_lockCostLabel", NewText("Cost", lockObject.transform));
        SetField(node, "m_lockChallengeLabel", NewText("Challenge", lockObject.transform, "挑战"));

        GameObject cost = NewNode("Cost", t);
        SetField(node, "m_cost", cost);
        SetField(node, "m_costLabel", NewText("Label", cost.transform));
        return node;
    }

    static TitleMessage CreateTitleMessage()
    {
        TitleMessage message = NewComponent<TitleMessage>("TitleMessage", null);
        message.Title = NewText("Title", message.transform);
        message.Subtitle = NewText("Subtitle", message.transform);
        // The title message passes a 4-second lifetime to GameContent.RemoveAfter, like the
        // transient texts.
        GameContent.RemoveAfter(message.gameObject, 4.0f);
        return message;
    }

    static CharacterMessage CreateCharacterMessage()
    {
        CharacterMessage message = NewComponent<CharacterMessage>("CharacterMessage", null);
        message.Image = NewImage("Portrait", message.transform);
        message.CharacterTitle = NewText("Title", message.transform);
        message.CharacterName = NewText("Name", message.transform);
        return message;
    }

    static POI CreatePOI()
    {
        POI poi = NewComponent<POI>("POI", null);
        poi.CanvasGroup = poi.gameObject.AddComponent<CanvasGroup>();
        poi.Icon = NewImage("Icon", poi.transform);
        poi.Label = NewText("Label", poi.transform);
        // Only the icon is listed as colourable; the label is not in the array.
        poi.ColorableElements = new Graphic[] { poi.Icon };
        return poi;
    }

    /// <summary>
    /// The lock-on reticule follows its own transform.
    /// </summary>
    static POITarget CreateReticulePOITarget()
    {
        POITarget target = new GameObject("ReticulePOITarget").AddComponent<POITarget>();
        // The reticule target points at its own transform.
        SetField(target, "m_targetTransform", target.transform);
        return target;
    }

    static TeamRosterWidget CreateTeamRoster(string name)
    {
        TeamRosterWidget roster = NewComponent<TeamRosterWidget>(name, null);
        roster.PlayerEntries = new LobbyPlayerEntry[GameData.maxPlayers];
        for (int i = 0; i < roster.PlayerEntries.Length; ++i)
        {
            roster.PlayerEntries[i] = NewPlayerEntry("Player" + i, roster.transform);
        }
        return roster;
    }

    /// <summary>
    /// One entry per playable character: a button that also carries the character's player entry
    /// (name, portrait and level).
    /// </summary>
    static CharacterSelectionWidget CreateCharacterSelection()
    {
        CharacterSelectionWidget widget = NewComponent<CharacterSelectionWidget>("CharacterSelection", null);
        // There is one entry per ID in GameContent.PlayableCharacterIDs. Each button is made with
        // NewComponent rather than NewButton, so it has no Label child; its children come from
        // FillPlayerEntry.
        widget.CharacterEntries = new CharacterSelectionEntry[GameContent.PlayableCharacterIDs.Length];
        for (int i = 0; i < widget.CharacterEntries.Length; ++i)
        {
            ShellUIButton button = NewComponent<ShellUIButton>("Character" + i, widget.transform);
            CharacterSelectionEntry entry = button.gameObject.AddComponent<CharacterSelectionEntry>();
            entry.Button = button;
            // The LobbyPlayerEntry is added to the button's own object, so its name, portrait,
            // level and other children all sit under the button.
            entry.Info = FillPlayerEntry(button.gameObject.AddComponent<LobbyPlayerEntry>());
            widget.CharacterEntries[i] = entry;
        }
        return widget;
    }

    static ChapterInfoWidget CreateChapterInfo()
    {
        ChapterInfoWidget widget = NewComponent<ChapterInfoWidget>("ChapterInfo", null);
        widget.ChapterPreview = NewImage("Preview", widget.transform);
        widget.ChapterName = NewText("Name", widget.transform);
        return widget;
    }

    /// <summary>
    /// The credits run for the length of their (blank) animation clip.
    /// </summary>
    static CreditsWidget CreateCredits(GameplayDatabase database)
    {
        CreditsWidget widget = NewComponent<CreditsWidget>("Credits", null);
        // The two clips last 20 s and 25 s, and the Animation's default clip is the regular
        // credits.
        widget.CreditsAnimation = EngineHost.CreateClip("Credits", 20.0f);
        widget.CreditsAnimationEasterEgg = EngineHost.CreateClip("CreditsEasterEgg", 25.0f);
        widget.Animation = widget.gameObject.AddComponent<Animation>();
        widget.Animation.clip = widget.CreditsAnimation;
        // The credits music is looked up in the music database under "Music_Credits".
        widget.Music = database.MusicDatabase.Find("Music_Credits");
        widget.ScrollingNonLayoutTransform = NewNode("Scrolling", widget.transform).transform;
        NewText("Text", widget.ScrollingNonLayoutTransform, "制作人员\n\n感谢游玩");
        return widget;
    }

    // World widgets

    internal static WorldWidget CreateWorldWidget(string name, string text)
    {
        // The same pair of fields, m_canvasGroup and m_text, is wired for every indicator that
        // WorldUI receives.
        WorldWidget widget = NewComponent<WorldWidget>(name, null);
        SetField(widget, "m_canvasGroup", widget.gameObject.AddComponent<CanvasGroup>());
        SetField(widget, "m_text", NewText("Text", widget.transform, text));
        return widget;
    }

    static EnemyHealthBar CreateEnemyHealthBar()
    {
        EnemyHealthBar bar = NewComponent<EnemyHealthBar>("EnemyHealthBar", null);
        ((RectTransform)bar.transform).sizeDelta = new Vector2(100.0f, 10.0f);
        SetField(bar, "m_canvasGroup", bar.gameObject.AddComponent<CanvasGroup>());
        // The bar's root transform is passed as m_rectTransform; it is a RectTransform because
        // NewNode created the object with one.
        SetField(bar, "m_rectTransform", bar.transform);
        SetField(bar, "m_healthBarImage", NewImage("Health", bar.transform));
        SetField(bar, "m_overlayImage", NewImage("Overlay", bar.transform));
        return bar;
    }

    // Shared widget parts

    static LobbyPlayerEntry NewPlayerEntry(string name, Transform parent)
    {
        // Split from FillPlayerEntry so that an entry added to an existing object, such as a
        // character button, can be filled the same way.
        return FillPlayerEntry(NewComponent<LobbyPlayerEntry>(name, parent));
    }

    static LobbyPlayerEntry FillPlayerEntry(LobbyPlayerEntry entry)
    {
        Transform t = entry.transform;
        entry.SessionPlayerNameText = NewText("Name", t);
        entry.ServerStatusImage = NewImage("ServerStatus", t);
        entry.CharacterImage = NewImage("Character", t);
        entry.CharacterLevelLabel = NewText("Level", t);
        // The chat bubble and the current-player highlight start inactive; the prestige widget and
        // its icon stay active.
        entry.ChatBubble = NewImage("ChatBubble", t).gameObject;
        entry.ChatBubble.SetActive(false);
        entry.PrestigeLevelWidget = NewNode("Prestige", t);
        entry.PrestigeLevelImage = NewImage("Icon", entry.PrestigeLevelWidget.transform);
        entry.CurrentPlayerHighlight = NewImage("Highlight", t).gameObject;
        entry.CurrentPlayerHighlight.SetActive(false);
        return entry;
    }

    static ScoreboardEntry NewScoreboardEntry(string name, Transform parent)
    {
        ScoreboardEntry entry = NewComponent<ScoreboardEntry>(name, parent);
        entry.Highlight = NewImage("Highlight", entry.transform).gameObject;
        // The row highlight starts hidden, and the five score columns follow it as sibling Texts.
        entry.Highlight.SetActive(false);
        entry.TotalScore = NewText("TotalScore", entry.transform);
        entry.Teamwork = NewText("Teamwork", entry.transform);
        entry.Kills = NewText("Kills", entry.transform);
        entry.Assists = NewText("Assists", entry.transform);
        entry.Deaths = NewText("Deaths", entry.transform);
        return entry;
    }

    /// <summary>
    /// A chat log in a scroll view above an input field. The HUD's input starts hidden until the
    /// chat key opens it.
    /// </summary>
    static ShellUIChatBox NewChatBox(string name, Transform parent, bool inputVisible)
    {
        ShellUIChatBox chatBox = NewComponent<ShellUIChatBox>(name, parent);
        CanvasGroup chatBoxCanvasGroup = chatBox.gameObject.AddComponent<CanvasGroup>();

        ScrollRect scrollRect = NewComponent<ScrollRect>("Log", chatBox.transform);
        Text text = NewText("Text", scrollRect.transform);
        // The log Text is the scroll view's content and carries its own ContentSizeFitter, which
        // is handed to the chat box through m_contentSizeFitter.
        chatBox.m_contentSizeFitter = text.gameObject.AddComponent<ContentSizeFitter>();
        scrollRect.content = text.rectTransform;

        CanvasGroup inputWidget = NewComponent<CanvasGroup>("Input", chatBox.transform);
        // With inputVisible false, the input group gets alpha 0 and interactable false, but its
        // objects and the field under it still exist.
        inputWidget.alpha = inputVisible ? 1.0f : 0.0f;
        inputWidget.interactable = inputVisible;
        InputField input = NewComponent<InputField>("Field", inputWidget.transform);

        SetField(chatBox, "m_chatBoxCanvasGroup", chatBoxCanvasGroup);
        SetField(chatBox, "m_inputWidget", inputWidget);
        SetField(chatBox, "m_input", input);
        SetField(chatBox, "m_text", text);
        SetField(chatBox, "m_scrollRect", scrollRect);
        return chatBox;
    }

    static UIBar NewBar(string name, Transform parent)
    {
        UIBar_Filled bar = NewComponent<UIBar_Filled>(name, parent);
        // The fill image is a child with the same name as the bar itself.
        SetField(bar, "m_barImage", NewImage(name, bar.transform));
        return bar;
    }

    static Scrollbar NewScrollbar(string name, Transform parent)
    {
        Scrollbar scrollbar = NewComponent<Scrollbar>(name, parent);
        // The cast is valid because NewNode creates Handle with a RectTransform.
        scrollbar.handleRect = (RectTransform)NewNode("Handle", scrollbar.transform).transform;
        return scrollbar;
    }

    /// <summary>
    /// A button with its label as a child Text.
    /// </summary>
    static ShellUIButton NewButton(string name, Transform parent, string label)
    {
        ShellUIButton button = NewComponent<ShellUIButton>(name, parent);
        // The label child is always named "Label"; the panels find it again through
        // GetComponentInChildren<Text>(true).
        NewText("Label", button.transform, label);
        return button;
    }

    /// <summary>
    /// A message object that is shown or hidden as a whole: a node holding one Text.
    /// </summary>
    static GameObject NewMessage(string name, Transform parent, string message)
    {
        GameObject node = NewNode(name, parent);
        NewText("Text", node.transform, message);
        // Every message starts inactive; callers that want it shown at once, such as the loading
        // spinner, must call SetActive(true) themselves.
        node.SetActive(false);
        return node;
    }

    static Text NewTransientText(string name, float lifetimeSeconds)
    {
        // The text is built as a root with no parent, then handed to GameContent.RemoveAfter with
        // the given lifetime.
        Text text = NewText(name, null);
        GameContent.RemoveAfter(text.gameObject, lifetimeSeconds);
        return text;
    }

    static Text NewText(string name, Transform parent, string text = "")
    {
        // The default text is empty, so labels made without a string start blank.
        Text label = NewComponent<Text>(name, parent);
        label.text = text;
        return label;
    }

    static Image NewImage(string name, Transform parent)
    {
        return NewComponent<Image>(name, parent);
    }

    static T NewComponent<T>(string name, Transform parent) where T : Component
    {
        // Every UI component here comes from this helper: a new RectTransform node carrying the
        // component T.
        return NewNode(name, parent).AddComponent<T>();
    }

    static GameObject NewNode(string name, Transform parent)
    {
        // Passing typeof(RectTransform) to the constructor makes the node's transform a
        // RectTransform from the start; with a null parent the node stays a root, which is how
        // each prefab root is made.
        GameObject node = new GameObject(name, typeof(RectTransform));
        if (parent != null)
        {
            // With false for worldPositionStays, the node keeps its local values instead of being
            // moved to keep its world position.
            node.transform.SetParent(parent, false);
        }
        return node;
    }

    internal static Transform NewPoint(string name, Transform parent, Vector3 localPosition)
    {
        // Points use a plain Transform. SetParent is called even when the parent is null, and the
        // local position is set only after parenting, so it is relative to the parent.
        Transform point = new GameObject(name).transform;
        point.SetParent(parent, false);
        point.localPosition = localPosition;
        return point;
    }

    static void SetField(object target, string fieldName, object value)
    {
        // Only forwards the call; all the by-name field assignment happens in
        // GameContent.SetField.
        GameContent.SetField(target, fieldName, value);
    }
}
