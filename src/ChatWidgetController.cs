using Roost;

/// <summary>
/// Always reports active, so while chat exists the player is treated as in a menu.
/// </summary>
public class ChatWidgetController : IShellUIWidgetController
	{
		private readonly ShellUIChatBox m_shellUIChatBox;

		public ChatWidgetController(ShellUIChatBox shellUIChatBox)
		{
			m_shellUIChatBox = shellUIChatBox;
		}

		bool IShellUIWidgetController.IsActive()
		{
			return true;
		}

		void IShellUIWidgetController.Activate()
		{
		}

		void IShellUIWidgetController.Update()
		{
			if(ApplicationManager.Instance.Profile.Settings.EnableChat)
			{
				m_shellUIChatBox.gameObject.SetActive(true);

				// Not initialized until we have a player with a character associated and there
				// exists a player nameplate component for this player.
				if(!m_shellUIChatBox.Initialized)
				{
					// Initialised once; sending a message clears the input and keeps it focused
					// for the next one.
					m_shellUIChatBox.Initialize(
						(string message) =>
						{
							ApplicationManager.Instance.SendChatMessage(message);

							m_shellUIChatBox.ActivateAndClearInputField();
						}, null);
				}

				// The full chat log is pushed every frame.
				m_shellUIChatBox.UpdateChatText(ApplicationManager.Instance.ChatLog, false);
			}
			else
			{
				m_shellUIChatBox.gameObject.SetActive(false);
			}
		}

		void IShellUIWidgetController.CleanUp()
		{
		}
	}
