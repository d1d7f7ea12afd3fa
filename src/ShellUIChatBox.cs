using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// Shows the shared chat log and sends typed lines through callbacks set in Initialize.
/// </summary>
public class ShellUIChatBox : MonoBehaviour
{
    /// <summary>
    /// A verticalNormalizedPosition of 0 is the bottom. Below 0.05, the view counts as pinned to
    /// the newest line.
    /// </summary>
    private const float kScrollLockThreshold = 0.05f;

    [SerializeField]
    private CanvasGroup     m_chatBoxCanvasGroup;

    [SerializeField]
    private CanvasGroup     m_inputWidget;

    [SerializeField]
    private InputField      m_input;

    [SerializeField]
    private Text            m_text;

    [SerializeField]
    public ContentSizeFitter m_contentSizeFitter;

    [SerializeField]
    private ScrollRect      m_scrollRect;

    [SerializeField]
    private SoundEffect     m_chirpSoundEffect;

    private Action<string> m_onChatSent;
    private Action m_onEndEdit;
    private bool m_initialized;
    private string m_previousChatText = string.Empty;

    public CanvasGroup ChatBoxCanvasGroup { get { return m_chatBoxCanvasGroup; } }
    public CanvasGroup InputWidget { get { return m_inputWidget; } }

    public bool Initialized { get { return m_initialized; } }

    private void Start()
    {
        Roost.Debug.Assert(m_input != null);
        Roost.Debug.Assert(m_text != null);
        Roost.Debug.Assert(m_scrollRect != null);
        Roost.Debug.Assert(m_contentSizeFitter != null);

        m_text.text = string.Empty;
        m_input.text = string.Empty;
        // Both Enter and losing focus end editing. OnEndEdit tells them apart.
        m_input.onEndEdit.AddListener(OnEndEdit);
    }

    /// <summary>
    /// Callbacks stay null until this runs, and the handlers check for null before calling them.
    /// </summary>
    public void Initialize(Action<string> onChatSent, Action onEndEdit)
    {
        m_initialized = true;
        m_onChatSent = onChatSent;
        m_onEndEdit = onEndEdit;

        // This chat log holds everything we may need to know about the chat, but is to be treated as readonly
        m_text.text = ApplicationManager.Instance.ChatLog.Trim();
        // The untrimmed log is stored because UpdateChatText compares against the raw string.
        m_previousChatText = ApplicationManager.Instance.ChatLog;
    }

    /// <summary>
    /// A line is sent only when Return was pressed this frame and the text is not empty. Losing
    /// focus any other way keeps the text. m_onEndEdit runs in both cases.
    /// </summary>
    private void OnEndEdit(string inputString)
    {
        Roost.Debug.Assert(m_input != null);

        if (Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrEmpty(inputString))
        {
            if (m_onChatSent != null)
                m_onChatSent(inputString);

            m_input.text = string.Empty;
        }

        if (m_onEndEdit != null)
            m_onEndEdit();
    }

    /// <summary>
    /// Easy way to update the text on our side, by just passing in the entire chat string and letting this component deal with finding the new stuff, if any
    /// </summary>
    public bool UpdateChatText(string chatText, bool alwaysLock)
    {
        if (chatText != m_previousChatText)
        {
            if(m_chirpSoundEffect != null)
            {
                // To make this a sound that doesn't use the gameplay audio manager, but still works like a sound effect
                UIManager.Instance.PlaySoundEffect(m_chirpSoundEffect);
            }
            // This position is read before the text changes, because the new content moves the
            // scroll position.
            bool wasLocked = m_scrollRect.verticalNormalizedPosition < kScrollLockThreshold;
            m_previousChatText = chatText;
            m_text.text = m_previousChatText.Trim();
            // The layout is sized first so that setting the position to 0 scrolls to the real
            // bottom of the new content.
            m_contentSizeFitter.SetLayoutVertical();
            // Stays at the bottom if the user was already there or alwaysLock is set. Otherwise
            // the user's scroll position is kept.
            if (wasLocked || alwaysLock)
            {
                m_scrollRect.verticalNormalizedPosition = 0.0f;
            }
            return true;
        }
        return false;
    }

    public bool IsInputFocused()
    {
        Roost.Debug.Assert(EventSystem.current != null);
        Roost.Debug.Assert(m_input != null);
        // Only true when the input itself is the selected object in the EventSystem.
        return EventSystem.current.currentSelectedGameObject == m_input.gameObject;
    }

    public void ActivateAndClearInputField()
    {
        Roost.Debug.Assert(EventSystem.current != null);
        Roost.Debug.Assert(m_input != null);

        m_input.text = string.Empty;

        // The field must be selected before ActivateInputField so that it takes keyboard focus.
        EventSystem.current.SetSelectedGameObject(m_input.gameObject);
        m_input.ActivateInputField();
    }
}
