/*
 * Prompt panel with title and description texts, yes and no buttons each with their own label, a
 * spinner and a spacer object.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Yes/No prompt controller class.
/// </summary>
public class YesNoPrompt : Panel
{
	public	Text			Title;
	public	Text			Description;
	public	ShellUIButton	YesButton;
	public	Text			YesButtonText;
	public	ShellUIButton	NoButton;
	public	Text			NoButtonText;
	public	GameObject		Spinner;
	public	GameObject		Spacer;
}
