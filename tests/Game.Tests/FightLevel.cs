using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The fight jobs' level: the start's plain level (placement data, GameManager, floor) plus what a job
/// places in it with the helpers below, all from the game's own components and prefabs. Scene
/// objects with a PhotonView get scene view IDs, as the editor gives them.
/// </summary>
public static class FightLevel
{
    static Transform s_root;
    static int s_nextViewID;

    /// <summary>
    /// Registers the level under every playable level's scene name; build places its content.
    /// </summary>
    public static void Register(Action build = null)
    {
        foreach (LevelDefinition level in Database.LevelDefinitionDatabase.GetData().Where(level => level.IsPlayable))
        {
            string sceneName = level.SceneName;
            EngineHost.RegisterScene(sceneName, () =>
            {
                s_root = Views.BuildLevelScene(sceneName).transform;
                s_nextViewID = 1;
                if (build != null)
                {
                    build();
                }
            });
        }
    }

    static GameplayDatabase Database { get { return ApplicationManager.Instance.GameplayDatabase; } }

    /// <summary>
    /// An enemy that spawns when the level starts (its own encounter); idle, it waits until a
    /// player comes within sight.
    /// </summary>
    public static Spawner Enemy(string enemyID, Vector3 position, bool idle = true)
    {
        GameObject encounter = Node(enemyID + "Encounter", Vector3.zero);
        encounter.AddComponent<LevelLoadedAction>();
        GameContent.SetField(encounter.AddComponent<Encounter>(), "m_idle", idle);
        Spawner spawner = new GameObject(enemyID + "Spawner").AddComponent<Spawner>();
        spawner.transform.SetParent(encounter.transform, false);
        spawner.transform.position = position;
        spawner.transform.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
        GameContent.SetField(spawner, "m_enemyDefinition", Database.Enemies.Find(enemyID));
        return spawner;
    }

    /// <summary>
    /// A boss that spawns when the level starts and moves between four points around it, as its
    /// boss challenge sets them.
    /// </summary>
    public static void Boss(string enemyID, Vector3 position)
    {
        Transform[] movePoints = Enumerable.Range(0, 4).Select(i => Node("MovePoint" + i, position + Quaternion.Euler(0.0f, i * 90.0f, 0.0f) * new Vector3(0.0f, 0.0f, 8.0f)).transform).ToArray();
        Enemy(enemyID, position, false).event_EntitySpawned += boss => boss.GetComponent<PatternAI>().SetMovePoints(movePoints);
    }

    public static Pickup Pickup(Pickup prefab, Vector3 position)
    {
        Pickup pickup = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
        pickup.transform.SetParent(s_root, true);
        pickup.photonView.viewID = s_nextViewID++;
        return pickup;
    }

    /// <summary>
    /// A breakable crate; broken, it drops the pickup, which is the key to the given doors.
    /// </summary>
    public static Prop Crate(Vector3 position, Pickup drop = null, params ActivatableObject[] opens)
    {
        Prop crate = UnityEngine.Object.Instantiate(EntityViews.Prefabs.Crate, position, Quaternion.identity);
        crate.transform.SetParent(s_root, true);
        crate.photonView.viewID = s_nextViewID++;
        if (drop != null)
        {
            EntityPickupSpawner spawner = crate.gameObject.AddComponent<EntityPickupSpawner>();
            GameContent.SetField(spawner, "m_pickupPrefab", drop);
            GameContent.SetField(spawner, "m_activatableObjects", opens);
        }
        return crate;
    }

    /// <summary>
    /// A door the player opens with Interact while standing in it; a locked one needs its key.
    /// Opening it gives everyone the objective award.
    /// </summary>
    public static ActivatableObject Door(Vector3 position, bool locked)
    {
        GameObject door = Node("Door", position);
        door.AddComponent<PhotonView>().viewID = s_nextViewID++;
        BoxCollider box = door.AddComponent<BoxCollider>();
        box.center = new Vector3(0.0f, 1.0f, 0.0f);
        box.size = new Vector3(3.0f, 2.0f, 3.0f);
        AwardAction award = door.AddComponent<AwardAction>();
        GameContent.SetField(award, "m_award", Database.AwardDefinitionDatabase.Find("Award_Objective"));
        POITarget poi = Node("DoorPOI", position + Vector3.up * 2.0f).AddComponent<POITarget>();
        GameContent.SetField(poi, "m_targetTransform", poi.transform);
        ActivatableObject activatable = door.AddComponent<ActivatableObject>();
        GameContent.SetField(activatable, "m_locked", locked);
        GameContent.SetField(activatable, "m_triggerdAction", award);
        GameContent.SetField(activatable, "m_worldWidgetPrefab", EntityViews.Prefabs.InteractWidget);
        GameContent.SetField(activatable, "m_lockedWorldWidgetPrefab", EntityViews.Prefabs.LockedWidget);
        GameContent.SetField(activatable, "m_poiTarget", poi);
        GameContent.SetField(activatable, "m_collider", box);
        return activatable;
    }

    /// <summary>
    /// A pit floor that knocks out whoever falls in (the kill volume attack, again every half
    /// second while they stay).
    /// </summary>
    public static void KillVolume(Vector3 position)
    {
        BoxCollider box = Node("KillVolume", position).AddComponent<BoxCollider>();
        box.size = new Vector3(4.0f, 1.0f, 4.0f);
        box.isTrigger = true;
        DamageVolume volume = box.gameObject.AddComponent<DamageVolume>();
        GameContent.SetField(volume, "m_attack", Database.HitInfo.KillVolumeAttack);
        GameContent.SetField(volume, "m_attackUntilExit", true);
        GameContent.SetField(volume, "m_attackCooldown", 0.5f);
    }

    /// <summary>
    /// Hosts an online game that remote friends join, then into the level as the character.
    /// Each friend's client is played by its messages' effect on the server: loaded, character
    /// chosen and confirmed; the server then spawns the friends' characters, which are returned.
    /// </summary>
    public static PlayerCharacter[] EnterOnlineWithFriends(string characterID, params string[] friendCharacterIDs)
    {
        Click("在线游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_Lobby);
        PlayerData[] friends = friendCharacterIDs.Select(id => ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer(PhotonHost.AddRemotePlayer("Friend"))).ToArray();
        Click("开始游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_LevelIntro);
        for (int i = 0; i < friends.Length; ++i)
        {
            friends[i].LoadedAndReady = true;
            friends[i].CharacterDefinitionID = friendCharacterIDs[i];
            friends[i].CharacterDefinitionChoiceConfirmed = true;
        }
        ChooseCharacter(characterID);
        RunUntil(() => friends.All(friend => friend.GetPlayerCharacter() != null));
        return friends.Select(friend => friend.GetPlayerCharacter()).ToArray();
    }

    public static PlayerCharacter EnterOnlineWithFriend(string characterID, string friendCharacterID)
    {
        return EnterOnlineWithFriends(characterID, friendCharacterID)[0];
    }

    /// <summary>
    /// From the main menu into the level offline as the character: the lobby's start, then the
    /// level intro's character choice and start.
    /// </summary>
    public static void EnterOffline(string characterID)
    {
        Click("离线游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_Lobby);
        Click("开始游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_LevelIntro);
        ChooseCharacter(characterID);
    }

    static void ChooseCharacter(string characterID)
    {
        Click("选择人物");
        Click(characterID.ToUpper());
        Click("开始游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_Main);
        // The camera leaves the intro view and settles behind the player.
        EngineHost.RunSeconds(1.0f);
    }

    static void Click(string label)
    {
        if (!EngineHost.Click(label))
        {
            throw new InvalidOperationException("nothing to click: " + label + "\n" + EngineHost.DescribeVisibleUI());
        }
        EngineHost.Step();
    }

    static void RunUntil(Func<bool> condition)
    {
        for (int frame = 0; !condition(); ++frame)
        {
            if (frame > 300)
            {
                throw new TimeoutException();
            }
            EngineHost.Step();
        }
    }

    static GameObject Node(string name, Vector3 position)
    {
        GameObject node = new GameObject(name);
        node.transform.SetParent(s_root, false);
        node.transform.position = position;
        return node;
    }
}
