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
    /// The payload cart: an entity that players deposit fuel into through its interact point.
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
            PhotonHost.RegisterPrefab(root);
            return cart;
        }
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
