/*
 * World-space widget that follows a target transform. It fades in while the local player is within
 * m_fadeDistance and ShowWidget allows it, and fades out otherwise. If Initialize has not set a
 * target, or the target is destroyed, the widget destroys itself on its next LateUpdate.
 */
using Roost;
using UnityEngine;
using UnityEngine.UI;
using Debug = Roost.Debug;

	public class WorldWidget : MonoBehaviour
	{
		[SerializeField]
		protected CanvasGroup m_canvasGroup;

		[SerializeField]
		private UnityEngine.UI.Text m_text;

		[SerializeField]
		private float m_fadeDistance = 40.0f;

		public UnityEngine.UI.Text TextWidget
		{
			get { return m_text; }
		}

		Transform m_target;

		public virtual void Initialize(Transform target)
		{
			Debug.Assert(m_canvasGroup != null);

			m_target = target;
		}

		protected virtual bool ShowWidget
		{
			get { return true; }
		}

		protected virtual void LateUpdate()
		{
            if (m_target == null)
            {
                Destroy(this.gameObject);
                m_target = null;
                return;
            }
            float distanceToTarget;
            if (GameManager.Instance.LocalPlayer != null)
            {
                distanceToTarget = Vector3.Distance(m_target.position, GameManager.Instance.LocalPlayer.transform.position);
            }
            else
            {
                distanceToTarget = float.MaxValue;
            }
            // Alpha moves at 5 per second, so a full fade takes 0.2 seconds; with no local player
            // the distance counts as infinite and the widget fades out.
            float alphaDir = 5.0f * ((distanceToTarget < m_fadeDistance && ShowWidget) ? 1.0f : -1.0f);

            m_canvasGroup.alpha = Mathf.Clamp(m_canvasGroup.alpha + alphaDir * Time.deltaTime, 0.0f, 1.0f);

			this.transform.position = m_target.position;
		}
	}
