/*
 * ScrollRect that ignores pointer dragging and instead scrolls vertically to keep the selected
 * child in view. Update moves the view only during the first 0.1 seconds after the selection
 * changes, or before any change has been recorded, then leaves it alone.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Roost;

public class ShellUIScrollRect : ScrollRect
{
	public override void OnBeginDrag (PointerEventData eventData)
	{
	}

	public override void OnDrag (PointerEventData eventData)
	{
	}

	public override void OnEndDrag (PointerEventData eventData)
	{
	}

	public void Update ()
	{
		GameObject selectedObject = null;
		if (EventSystem.current != null) {
			selectedObject = EventSystem.current.currentSelectedGameObject;
		}

		// Check the current selection, and if something is selected, make sure it's visible

		if ((selectedObject != null) && (selectedObject.transform.IsChildOf (transform))) {
			// Is the selected item visible
			if ((m_timer == null) || (!m_timer.HasElapsed)) {
				RectTransform viewportRectTransform = GetComponent<RectTransform> ();
				RectTransform selectedRectTransform = selectedObject.GetComponent<RectTransform> ();

				Vector3 deltaPos = viewportRectTransform.localPosition - selectedRectTransform.localPosition;

				// Scrollable range in content units, e.g. content 1000 high in a 400 viewport
				// gives 600.
				float contentDeltaTop = content.rect.height - viewportRectTransform.rect.height;

				float distanceFromTop = content.rect.height - deltaPos.y;
				float currentPosition = normalizedPosition.y * contentDeltaTop;

				float currentBottom = currentPosition + viewportRectTransform.rect.height;
				float tgtBottom = currentPosition + selectedRectTransform.rect.height;

				float lerpSpeed = 2000;

				// E.g. normalized y 0.5 gives currentPosition 300 and currentBottom 700; a
				// distanceFromTop of 750 shifts by 50 to 350, normalized about 0.583.
				if (distanceFromTop > currentBottom) {
					float delta = distanceFromTop - currentBottom;

					float newPos = currentPosition + delta;

					float normalizedPos = newPos / contentDeltaTop;

					// With speed 2000 the lerp factor exceeds 1 for any frame longer than half a
					// millisecond and Lerp clamps it, so this effectively jumps; x is set to 0.
					normalizedPosition = Vector2.Lerp (normalizedPosition, new Vector2 (0, normalizedPos), lerpSpeed * Time.deltaTime);
				} else if (distanceFromTop < tgtBottom) {
					float delta = distanceFromTop - tgtBottom;

					float newPos = currentPosition + delta;

					float normalizedPos = newPos / contentDeltaTop;

					normalizedPosition = Vector2.Lerp (normalizedPosition, new Vector2 (0, normalizedPos), lerpSpeed * Time.deltaTime);
				}
			}
		}

		if (m_previouslySelectedGameObject != selectedObject) {
			m_previouslySelectedGameObject = selectedObject;
			m_timer = new Timer (0.1f);
		}
	}

	GameObject m_previouslySelectedGameObject;
	Timer m_timer;
}
