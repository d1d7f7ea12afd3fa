// Stand-in for UnityEngine's Canvas, CanvasGroup and CanvasRenderer (engine not present): nothing is drawn.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    /// <summary>Alpha and interactable apply to the whole subtree (up to a group that ignores its parents).</summary>
    public class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;
        [SerializeField]
        private bool m_Interactable = true;
        [SerializeField]
        private bool m_BlocksRaycasts = true;
        [SerializeField]
        private bool m_IgnoreParentGroups = false;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return m_IgnoreParentGroups; }
            set { m_IgnoreParentGroups = value; }
        }

        /// <summary>False when an enabled group on the object or above it has alpha 0.</summary>
        internal static bool IsVisible(Transform t)
        {
            return Walk(t, true);
        }

        /// <summary>False when an enabled group on the object or above it is not interactable.</summary>
        internal static bool AllowsInteraction(Transform t)
        {
            return Walk(t, false);
        }

        private static bool Walk(Transform t, bool alphaCheck)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled)
                {
                    continue;
                }
                if (alphaCheck ? group.alpha <= 0f : !group.interactable)
                {
                    return false;
                }
                if (group.ignoreParentGroups)
                {
                    return true;
                }
            }
            return true;
        }
    }

    public class CanvasRenderer : Component
    {
        public void SetAlpha(float alpha)
        {
        }
    }
}
