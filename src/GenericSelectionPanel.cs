/*
 * Panel that hands out its pre-placed selection items one at a time, activating each as it is
 * allocated.
 */
using UnityEngine;
using UnityEngine.UI;
using Roost;

public class GenericSelectionPanel : Panel
{
	public Text							TitlePrefaceLabel;
	public Text							TitleLabel;
	public ShellUIButton				BackButton;
	public GameObject					DescriptionBar;
	public GenericSelectionItem[]		SelectionItems = new GenericSelectionItem[0];

	private int							m_selectionItemAllocationIndex;

	/// <summary>
	/// Advances a private cursor through SelectionItems; once every item has been handed out, it
	/// returns null.
	/// </summary>
	public GenericSelectionItem AllocateGenericSelectionItem()
	{
		if (m_selectionItemAllocationIndex < SelectionItems.Length)
		{
			var selectionItem = SelectionItems[m_selectionItemAllocationIndex++];
			Roost.Debug.Assert(selectionItem != null);

			selectionItem.gameObject.SetActive(true);
			return selectionItem;
		}

		return null;
	}
}
