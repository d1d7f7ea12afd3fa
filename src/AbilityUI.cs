/*
 * Holds inspector references for one ability button: its image, title text and cost pip bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityUI:MonoBehaviour
{
	public Image ButtonImage;
	public Text Title;
	public PipBar CostPips;
}
