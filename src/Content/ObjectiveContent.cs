using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The objectives' content in its plainest form: the network prefabs the point defence (generator
/// and substations) and payload (cart) challenges spawn by name, registered with Photon the way
/// PUN finds them in a Resources folder, and the interact point the cart and fuel points use.
/// </summary>
public static class ObjectiveContent
{
    public const string GeneratorName = "Generator";
    public const string SubstationName = "Substation";
    public const string PayloadCartName = "PayloadCart";

    /// <summary>
    /// An objective prop (one the Grimm attack) with the given health; aggro draws them to it.
    /// </summary>
    public static Prop CreateObjectivePropPrefab(string name, int health, float aggro)
    {
        using (EngineHost.PrefabScope())
        {
            GameObject root = new GameObject(name);
            root.AddComponent<PhotonView>();
            CharacterStats stats = root.AddComponent<CharacterStats>();
            stats.m_stats.maxHealth = health;
            stats.m_stats.curHealth = health;
            root.AddComponent<BoxCollider>().size = new Vector3(2.0f, 2.0f, 2.0f);
            Prop prop = root.AddComponent<Prop>();
            GameContent.SetField(prop, "m_propType", Prop.PropTypeEnum.Objective);
            GameContent.SetField(prop, "m_baseAggro", aggro);
            GameObject living = new GameObject("Living");
            living.transform.SetParent(root.transform, false);
            GameObject dead = new GameObject("Dead");
            dead.transform.SetParent(root.transform, false);
            GameContent.SetField(prop, "m_livingGameObject", living);
            GameContent.SetField(prop, "m_deadGameObject", dead);
            PhotonHost.RegisterPrefab(root);
            return prop;
        }
    }

    /// <summary>
    /// The payload cart: an entity that players deposit fuel into through its interact point, with
    /// a sound for moving and one for standing, and two wheels that spin as it rolls.
    /// </summary>
    public static PayloadCart CreatePayloadCartPrefab()
    {
        using (EngineHost.PrefabScope())
        {
            GameObject root = new GameObject(PayloadCartName);
            root.AddComponent<PhotonView>();
            root.AddComponent<CharacterStats>();
            root.AddComponent<BoxCollider>().size = new Vector3(2.0f, 1.5f, 3.0f);
            PayloadCart cart = root.AddComponent<PayloadCart>();
            GameContent.SetField(cart, "m_activatableObject", CreateActivatableObject("Deposit", root.transform, "放入燃料"));
            GameContent.SetField(cart, "m_movingAudio", Views.NewPoint("MovingAudio", root.transform, Vector3.zero).gameObject.AddComponent<AudioSource>());
            GameContent.SetField(cart, "m_stationaryAudio", Views.NewPoint("StationaryAudio", root.transform, Vector3.zero).gameObject.AddComponent<AudioSource>());
            GameContent.SetField(cart, "m_wheels", new[] { CreateWheel("Wheel", root.transform, false), CreateWheel("SideWheel", root.transform, true) });
            PhotonHost.RegisterPrefab(root);
            return cart;
        }
    }

    /// <summary>
    /// A cart wheel that spins on its own X axis or, modelled lying on its side, on its own up axis.
    /// </summary>
    static Rotate CreateWheel(string name, Transform cart, bool lyingOnItsSide)
    {
        Transform wheel = Views.NewPoint(name, cart, new Vector3(0.0f, 0.5f, 0.0f));
        wheel.gameObject.AddComponent<MeshRenderer>();
        Rotate rotate = wheel.gameObject.AddComponent<Rotate>();
        if (lyingOnItsSide)
        {
            wheel.localRotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
            GameContent.SetField(rotate, "m_rotateUp", false);
            GameContent.SetField(rotate, "m_rotateAngle", true);
        }
        return rotate;
    }

    /// <summary>
    /// An interact point: a trigger sphere of 3 m with its prompt widget and marker.
    /// </summary>
    public static ActivatableObject CreateActivatableObject(string name, Transform parent, string prompt)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent, false);
        gameObject.AddComponent<PhotonView>();
        SphereCollider trigger = gameObject.AddComponent<SphereCollider>();
        trigger.radius = 3.0f;
        trigger.isTrigger = true;
        POITarget poiTarget = gameObject.AddComponent<POITarget>();
        GameContent.SetField(poiTarget, "m_targetTransform", gameObject.transform);
        GameContent.SetField(poiTarget, "m_label", prompt);

        WorldWidget widget;
        using (EngineHost.PrefabScope())
        {
            widget = new GameObject(name + "Prompt", typeof(RectTransform)).AddComponent<WorldWidget>();
            GameContent.SetField(widget, "m_canvasGroup", widget.gameObject.AddComponent<CanvasGroup>());
            Text text = new GameObject("Text", typeof(RectTransform)).AddComponent<Text>();
            text.transform.SetParent(widget.transform, false);
            text.text = prompt;
            GameContent.SetField(widget, "m_text", text);
        }

        ActivatableObject activatableObject = gameObject.AddComponent<ActivatableObject>();
        GameContent.SetField(activatableObject, "m_worldWidgetPrefab", widget);
        GameContent.SetField(activatableObject, "m_poiTarget", poiTarget);
        GameContent.SetField(activatableObject, "m_collider", trigger);
        return activatableObject;
    }
}
