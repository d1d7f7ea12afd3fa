using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Base for menu panels: visibility goes through a CanvasGroup, and a gamepad-usable selection is
/// kept while the panel is visible.
/// </summary>
public class Panel : MonoBehaviour
{
    // Public Properties

    public Selectable FirstSelected;
    private GameObject m_lastSelectedGameObject;

    public CanvasGroup CanvasGroup
    {
        get { return m_canvasGroup; }
    }

    public bool IsVisible
    {
        // Visibility is read back from interactable, so changing alpha alone does not count as
        // shown or hidden.
        get { return m_canvasGroup.interactable == true; }
    }

    // Member Variables

    private CanvasGroup m_canvasGroup;

    // MonoBehaviour Methods

    protected virtual void Awake()
    {
        m_canvasGroup = GetComponent<CanvasGroup>();
        if (m_canvasGroup == null)
        {
            // Added when missing so every panel can be shown or hidden the same way.
            m_canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    protected virtual void Start()
    {
        Roost.Debug.Assert(EventSystem.current != null);

        if (FirstSelected != null)
        {
            EventSystem.current.SetSelectedGameObject(FirstSelected.gameObject);
        }
    }

    // Public Methods

    public void Show()
    {
        SetVisibility(true);
    }

    public void Hide()
    {
        SetVisibility(false);
    }

    public void SetVisibility(bool visible)
    {
        Roost.Debug.Assert(m_canvasGroup != null);

        // Turning off raycasts as well as alpha stops a hidden panel from catching clicks.
        m_canvasGroup.alpha = visible == true ? 1 : 0;
        m_canvasGroup.interactable = visible;
        m_canvasGroup.blocksRaycasts = visible;

        // Drops the selection only when it belongs to this panel, so hiding a panel does not steal
        // focus from another one.
        if (visible == false &&
            EventSystem.current.currentSelectedGameObject != null &&
            EventSystem.current.currentSelectedGameObject.transform.IsChildOf(m_canvasGroup.transform) == true)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    // A lot of the panels want to hold onto their own selection state
    // and not rely on the event system to keep track of it for them.
    // This allows components to say that they know better than the
    // event system, and their selection should override what the
    // EventSystem thinks is right.
    public void ForceSelection(GameObject desiredSelection)
    {
        m_lastSelectedGameObject = desiredSelection;
        // Clearing the selection makes the next Update restore the forced object through the same
        // restore path.
        EventSystem.current.SetSelectedGameObject(null);
    }

    // MonoBehaviour Methods

    protected virtual void Update()
    {
        // Hidden panels neither restore nor cache selection, so they leave other panels alone.
        if (IsVisible == true)
        {
            // This is usually hit when you select something and then
            // move off somewhere else with the mouse. Without a selection
            // you can't use the gamepad at all, so restore one immediately
            if (EventSystem.current.currentSelectedGameObject == null ||
                EventSystem.current.currentSelectedGameObject.activeSelf == false)
            {
                // First, try to use the last selected gameobject
                if (m_lastSelectedGameObject != null &&
                    m_lastSelectedGameObject.activeSelf == true)
                {
                    EventSystem.current.SetSelectedGameObject(m_lastSelectedGameObject);
                }
                // Then try and use the object this panel has set as it's first selected
                else if (FirstSelected != null &&
                         FirstSelected.gameObject.activeSelf == true)
                {
                    EventSystem.current.SetSelectedGameObject(FirstSelected.gameObject);
                }
            }

            // Cache the selected game object
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                m_lastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
            }
        }
    }
}
