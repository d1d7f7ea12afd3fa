// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Text and Image (engine not present): values only, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// Unity's Graphic also marks its vertices dirty when the colour changes, so the canvas
        /// rebuilds. This setter only stores the value and makes no check for a change.
        /// </summary>
        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>The object's RectTransform; a plain Transform is turned into one, as the engine's
        /// required component would.</summary>
        public RectTransform rectTransform
        {
            get { return UIUtil.GetRectTransform(gameObject); }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer renderer = GetComponent<CanvasRenderer>();
                return renderer != null ? renderer : gameObject.AddComponent<CanvasRenderer>();
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string m_Text = string.Empty;
        [SerializeField]
        private int m_FontSize = 14;
        [SerializeField]
        private Font m_Font;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite m_Sprite;
        [SerializeField]
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        /// <summary>Whether the game has set the fill, so the printed UI shows it.</summary>
        internal bool FillSet { get; private set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); FillSet = true; }
        }
    }

    internal static class UIUtil
    {
        public static RectTransform GetRectTransform(GameObject gameObject)
        {
            RectTransform rectTransform = gameObject.transform as RectTransform;
            return rectTransform != null ? rectTransform : gameObject.AddComponent<RectTransform>();
        }
    }
}
