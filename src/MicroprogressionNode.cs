/*
 * Draws one selectable upgrade node in the character upgrade tree. Initialize takes a
 * CharacterUpgrade and a character definition, fills in the icons, backgrounds and cost labels,
 * and reports selection through a callback. SetNodeState picks one of nine visual states, and
 * UpdateImage shows only the pieces that state needs. On its first Update the node moves up one
 * level in the hierarchy. When the node is selected it is drawn above its siblings, its animation
 * plays and a cursor sound is heard.
 */
using System;
using Roost;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MicroprogressionNode : Selectable
{
    // Constants

    public const NodeState kDefaultNodeState = NodeState.Unavailable;

    // Enums

    public enum NodeState
    {
        Equipped_On,
        Equipped_Off,
        Available_On,
        Available_Off,
        Locked_On,
        Locked_Off,
        ChallengeLocked_On,
        ChallengeLocked_Off,
        Unavailable,
    }

    // Public Properties

    public CharacterUpgrade Upgrade
    {
        get { return m_characterUpgrade; }
    }

    // MonoBehaviour Variables

    [SerializeField]
    private Animation m_animation;
    [SerializeField]
    private CanvasGroup m_canvasGroup;
    [SerializeField]
    private Image m_equippedIcon;
    [SerializeField]
    private Image m_unequippedIconOn;
    [SerializeField]
    private Image m_unequippedIconOff;
    [SerializeField]
    private Image m_equippedBackgroundOn;
    [SerializeField]
    private Image m_equippedBackgroundOff;
    [SerializeField]
    private Image m_unequippedBackgroundOn;
    [SerializeField]
    private Image m_unequippedBackgroundOff;
    [SerializeField]
    private Image m_unavailableBackground;
    [SerializeField]
    private GameObject m_lock;
    [SerializeField]
    private Text m_lockCostLabel;
    [SerializeField]
    private Text m_lockChallengeLabel;
    [SerializeField]
    private GameObject m_cost;
    [SerializeField]
    private Text m_costLabel;

    // Member Variables

    private CharacterUpgrade m_characterUpgrade;
    private NodeState m_nodeState = kDefaultNodeState;
    private Action m_onSelected;
    /// <summary>
    /// This records the parent at Start so that Update can move the node out of it once.
    /// </summary>
    private Transform m_originalParent;

    // Public Methods

    public void Initialize(CharacterUpgrade characterUpgrade, PlayableCharacterDefinition characterDefinition, Action onSelected)
    {
        Roost.Debug.Assert(characterUpgrade != null);
        Roost.Debug.Assert(characterDefinition != null);
        Roost.Debug.Assert(onSelected != null);
        Roost.Debug.Assert(m_canvasGroup != null);
        Roost.Debug.Assert(m_equippedIcon != null);
        Roost.Debug.Assert(m_unequippedIconOn != null);
        Roost.Debug.Assert(m_unequippedIconOff != null);
        Roost.Debug.Assert(m_equippedBackgroundOn != null);
        Roost.Debug.Assert(m_equippedBackgroundOff != null);
        Roost.Debug.Assert(m_unequippedBackgroundOn != null);
        Roost.Debug.Assert(m_unequippedBackgroundOff != null);
        Roost.Debug.Assert(m_unavailableBackground != null);
        Roost.Debug.Assert(m_lock != null);
        Roost.Debug.Assert(m_lockCostLabel != null);
        Roost.Debug.Assert(m_lockChallengeLabel != null);
        Roost.Debug.Assert(m_cost != null);
        Roost.Debug.Assert(m_costLabel != null);

        m_characterUpgrade = characterUpgrade;
        m_onSelected = onSelected;

        m_equippedIcon.sprite = m_characterUpgrade.EquippedIcon;
        m_unequippedIconOn.sprite = m_characterUpgrade.UnequippedIcon;
        m_unequippedIconOff.sprite = m_characterUpgrade.UnequippedIcon;

        m_lockCostLabel.text = m_characterUpgrade.SkillPointCost.ToString();
        m_costLabel.text = m_characterUpgrade.SkillPointCost.ToString();

        // The character definition supplies only the equipped backgrounds. The unequipped and
        // unavailable backgrounds keep their serialized sprites.
        m_equippedBackgroundOn.sprite = characterDefinition.NodeBackgroundOn;
        m_equippedBackgroundOff.sprite = characterDefinition.NodeBackgroundOff;

        // The call redraws even when the state has not changed, which SetNodeState would skip.
        UpdateImage();
    }

    // MonoBehaviour Methods

    protected override void Start()
    {
        base.Start();

        // The parent is captured only once, so a later Start call does not overwrite the original
        // parent after Update has moved the node.
        if (m_originalParent == null)
        {
            m_originalParent = transform.parent;
        }
    }

    private void Update()
    {
        // The node is moved to its grandparent and keeps its world position (second argument
        // true). After the move the parent no longer matches, so this runs only once. From then
        // on, SetAsLastSibling in OnSelect orders the node among the grandparent's children.
        if (m_originalParent == transform.parent)
        {
            transform.SetParent(m_originalParent.parent, true);
        }
    }

    // Public Methods

    public void SetNodeState(NodeState newState)
    {
        // Setting the same state again does nothing, which avoids turning every element off and
        // back on.
        if (m_nodeState != newState)
        {
            m_nodeState = newState;
            UpdateImage();
        }
    }

    // Member Methods

    private void UpdateImage()
    {
        // Everything is reset first, so each case only has to turn on its own pieces. Interactable
        // is set back to true here, so only Unavailable turns it off.
        m_canvasGroup.interactable = true;
        m_equippedIcon.gameObject.SetActive(false);
        m_unequippedIconOn.gameObject.SetActive(false);
        m_unequippedIconOff.gameObject.SetActive(false);
        m_equippedBackgroundOn.gameObject.SetActive(false);
        m_equippedBackgroundOff.gameObject.SetActive(false);
        m_unequippedBackgroundOn.gameObject.SetActive(false);
        m_unequippedBackgroundOff.gameObject.SetActive(false);
        m_unavailableBackground.gameObject.SetActive(false);
        m_lock.SetActive(false);
        m_lockCostLabel.gameObject.SetActive(false);
        m_lockChallengeLabel.gameObject.SetActive(false);
        m_cost.SetActive(false);
        m_costLabel.gameObject.SetActive(false);

        switch (m_nodeState)
        {
            case NodeState.Equipped_On:
                m_equippedIcon.gameObject.SetActive(true);
                m_equippedBackgroundOn.gameObject.SetActive(true);
                break;
            case NodeState.Equipped_Off:
                m_equippedIcon.gameObject.SetActive(true);
                m_equippedBackgroundOff.gameObject.SetActive(true);
                break;
            // Only Available_On shows the purchase cost. Locked_On shows the cost on the lock,
            // ChallengeLocked_On shows the challenge label, and the _Off lock states show the lock
            // with no label.
            case NodeState.Available_On:
                m_unequippedIconOn.gameObject.SetActive(true);
                m_unequippedBackgroundOn.gameObject.SetActive(true);
                m_cost.SetActive(true);
                m_costLabel.gameObject.SetActive(true);
                break;
            case NodeState.Available_Off:
                m_unequippedIconOff.gameObject.SetActive(true);
                m_unequippedBackgroundOff.gameObject.SetActive(true);
                break;
            case NodeState.Locked_On:
                m_unequippedIconOn.gameObject.SetActive(true);
                m_unequippedBackgroundOn.gameObject.SetActive(true);
                m_lock.SetActive(true);
                m_lockCostLabel.gameObject.SetActive(true);
                break;
            case NodeState.Locked_Off:
                m_unequippedIconOff.gameObject.SetActive(true);
                m_unequippedBackgroundOff.gameObject.SetActive(true);
                m_lock.SetActive(true);
                break;
            case NodeState.ChallengeLocked_On:
                m_unequippedIconOn.gameObject.SetActive(true);
                m_unequippedBackgroundOn.gameObject.SetActive(true);
                m_lock.SetActive(true);
                m_lockChallengeLabel.gameObject.SetActive(true);
                break;
            case NodeState.ChallengeLocked_Off:
                m_unequippedIconOff.gameObject.SetActive(true);
                m_unequippedBackgroundOff.gameObject.SetActive(true);
                m_lock.SetActive(true);
                break;
            case NodeState.Unavailable:
                m_unavailableBackground.gameObject.SetActive(true);
                m_canvasGroup.interactable = false;
                break;
        }
    }

    // EventSystems.Selectable Methods

    public override void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering selects the node only while it is interactable, so Unavailable nodes never
        // become selected by the mouse.
        if (EventSystem.current != null && m_canvasGroup.interactable == true)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        // The animation plays each time the node is selected. OnDeselect stops it and resets the
        // scale.
        m_animation.Play();

        if (m_onSelected != null)
        {
            m_onSelected();
        }

        // Moving the node last among its siblings draws it above the other nodes under the same
        // parent.
        transform.SetAsLastSibling();

        UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.CursorMove);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        m_animation.Stop();
        // The scale is reset to 1 because stopping the animation partway can leave the node at an
        // in-between size.
        transform.localScale = Vector3.one;
    }
}
