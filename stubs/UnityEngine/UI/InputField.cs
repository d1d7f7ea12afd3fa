// Stand-in for UnityEngine.UI's InputField (engine not present): single-line text typed from Input.inputString while focused.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Selecting (or ActivateInputField) focuses the field from the next frame on, as the engine
    /// does in LateUpdate. While focused, the input module hands it each frame's keys: typed
    /// characters append, Backspace deletes, Return ends the edit, Escape restores the text the
    /// edit started with and ends it. Ending the edit (or losing the selection) fires onEndEdit.
    /// </summary>
    public class InputField : Selectable, ISubmitHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField]
        private string m_Text = string.Empty;

        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private bool m_hasFocus;
        private bool m_activateNextUpdate;
        private string m_originalText = string.Empty;

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool isFocused
        {
            get { return m_hasFocus; }
        }

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
            {
                m_activateNextUpdate = true;
            }
        }

        public void DeactivateInputField()
        {
            m_activateNextUpdate = false;
            if (!m_hasFocus)
            {
                return;
            }
            m_hasFocus = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!m_hasFocus)
            {
                ActivateInputField();
            }
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        private void LateUpdate()
        {
            if (m_activateNextUpdate && !m_hasFocus)
            {
                m_hasFocus = true;
                m_originalText = m_Text;
            }
            m_activateNextUpdate = false;
        }

        /// <summary>Called by the input module each frame while this field is selected and focused.</summary>
        internal void ProcessKeyboard()
        {
            string typed = Input.inputString ?? string.Empty;
            foreach (char c in typed)
            {
                if (c == '\b')
                {
                    DeleteLast();
                }
                else if (c == '\n' || c == '\r')
                {
                    DeactivateInputField();
                    return;
                }
                else if (!char.IsControl(c))
                {
                    text = m_Text + c;
                }
            }
            if (Input.GetKeyDown(KeyCode.Backspace) && typed.IndexOf('\b') < 0)
            {
                DeleteLast();
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                text = m_originalText;
                DeactivateInputField();
            }
            else if (Input.GetKeyDown(KeyCode.Return))
            {
                DeactivateInputField();
            }
        }

        private void DeleteLast()
        {
            if (m_Text.Length > 0)
            {
                text = m_Text.Substring(0, m_Text.Length - 1);
            }
        }
    }
}
