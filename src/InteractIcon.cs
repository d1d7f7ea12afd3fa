/*
 * Places a UI icon over the screen position of the targeted Interact's pivot, shows its info text,
 * and fades in while a target is set and out when it is cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;
using Roost;

public class InteractIcon : MonoBehaviour
{
	public Interact targetInteract
	{
		get;
		set;
	}

	[SerializeField]
	private RectTransform m_rectTransform;
  	[SerializeField]
	 private CanvasGroup m_canvasGroup;
	[SerializeField]
  	private Text m_infoUI;

	

	// Update is called once per frame
	void Update ()
	{
	    if (targetInteract != null)
      {
        Vector3 position = Camera.main.WorldToScreenPoint(targetInteract.GetPivot().position);
        position -= transform.root.position;

        // Setting up anchored position properly requires accounting for the root scale
        position.x = position.x / transform.root.localScale.x;
        position.y = position.y / transform.root.localScale.y;

        // E.g. a screen offset of (200, 100) under a root scale of 0.5 gives an anchored position
        // of (400, 200).
        m_rectTransform.anchoredPosition = position;

        m_infoUI.text = targetInteract.GetInfoText();

        if(m_canvasGroup.alpha < 1.0f)
        {
          // At 5 per second, a full fade from 0 to 1 takes 0.2 seconds.
          m_canvasGroup.alpha += 5.0f * Time.deltaTime;
        }
      }
      else if(m_canvasGroup.alpha > 0.0f)
      {
        m_canvasGroup.alpha -= 5.0f * Time.deltaTime;
      }
  }
}
