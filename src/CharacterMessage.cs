/*
 * Component holding a character image plus title and name texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterMessage : MonoBehaviour
{
	public	Image	Image;
	public	Text	CharacterTitle;
	public	Text	CharacterName;
}
