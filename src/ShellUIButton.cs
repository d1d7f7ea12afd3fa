using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Roost;

/// <summary>
/// Button that plays UI sounds, shows its description text while selected and raises select and
/// deselect events.
/// </summary>
public class ShellUIButton : Button
{
	[SerializeField]
	private string m_description = string.Empty;

	[SerializeField]
	private Text m_descriptionText = null;

	[SerializeField]
	private SoundEffect m_overrideSoundEffect = null;

	public delegate void ButtonSelectedDelegate(ShellUIButton thisButton);
	public event ButtonSelectedDelegate event_OnButtonSelected;
	public event ButtonSelectedDelegate event_OnButtonDeselected;

	/// <summary>
	/// Mouse hover moves the selection only when the mouse actually moved, so a stationary cursor
	/// does not take the selection from the controller.
	/// </summary>
	public override void OnPointerEnter(PointerEventData eventData)
	{
		if(IsInteractable() && EventSystem.current != null && gameObject != null && ApplicationManager.Instance.PlayerInput.DidMouseMove)
		{
			// In alot of situations, the first time a player moves the mouse they
			// are jumping from their selection from the controller back to the mouse.
			// To avoid the player looking like they selected something and forgetting about
			// How things work, don't highlight buttons when they first move the mouse.
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	public override void OnSelect(BaseEventData eventData)
	{
		Compiler.Unused(m_descriptionText);

		// The select sound only plays for interactable buttons, but the description and the event
		// still fire for non-interactable ones.
		if(IsInteractable())
		{
			UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.MenuSelect);
		}
		
		if(m_descriptionText != null)
		{
			m_descriptionText.gameObject.SetActive(true);
			m_descriptionText.text = m_description;
		}

		if(event_OnButtonSelected != null)
		{
			event_OnButtonSelected(this);
		}

		// Base selection runs last, after the description and listeners have been updated.
		base.OnSelect(eventData);
	}

	public override void OnDeselect(BaseEventData eventData)
	{
		base.OnDeselect(eventData);

		if(m_descriptionText != null)
		{
			m_descriptionText.gameObject.SetActive(false);
			m_descriptionText.text = string.Empty;
		}

		if(event_OnButtonDeselected != null)
		{
			event_OnButtonDeselected(this);
		}
	}

	public override void OnSubmit(BaseEventData eventData)
	{
		if(IsInteractable())
		{
			// Submit and click share the same sound choice: the override if set, otherwise the
			// menu opened sound.
			UIManager.Instance.PlaySoundEffect(m_overrideSoundEffect != null ? m_overrideSoundEffect : UIManager.Instance.UISounds.MenuOpened);
		}

		base.OnSubmit(eventData);
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		if(IsInteractable())
		{
			UIManager.Instance.PlaySoundEffect(m_overrideSoundEffect != null ? m_overrideSoundEffect : UIManager.Instance.UISounds.MenuOpened);
		}

		base.OnPointerClick(eventData);
	}

	public void SetDescription(string description)
	{
		// Only stored here; the description text shows it on the next select.
		m_description = description;
	}
}
