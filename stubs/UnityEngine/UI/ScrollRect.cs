// Stand-in for UnityEngine.UI's ScrollRect, Mask and ContentSizeFitter (engine not present): no layout, positions are kept as values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        private RectTransform m_Content;

        // Nothing is laid out, so the position stays where it was set, within 0..1 as a settled view is.
        private Vector2 m_normalizedPosition = Vector2.zero;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return m_normalizedPosition; }
            set { m_normalizedPosition = new Vector2(Settle(value.x), Settle(value.y)); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_normalizedPosition.y; }
            set { m_normalizedPosition.y = Settle(value); }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        private static float Settle(float value)
        {
            return float.IsNaN(value) ? 0f : Mathf.Clamp01(value);
        }
    }

    public class Mask : UIBehaviour
    {
        public RectTransform rectTransform
        {
            get { return UIUtil.GetRectTransform(gameObject); }
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public virtual void SetLayoutVertical() { }
    }
}
