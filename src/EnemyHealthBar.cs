/*
 * World-space health bar that sizes a fill image to the health fraction, tints it between two
 * colors and briefly flashes an overlay when health drops. SetBarWidth sets the full width, and
 * UpdateHealth sizes the fill against it.
 */
using UnityEngine;
using UnityEngine.UI;
using Roost;
using System.Collections;
using Debug = Roost.Debug;

public class EnemyHealthBar : WorldWidget
{
    [SerializeField]
    private RectTransform m_rectTransform;

    [SerializeField]
    private Image m_healthBarImage;

    [SerializeField]
    private Image m_overlayImage;

    /// <summary>
    /// The bar is hidden at exactly 0 or 1 and outside that range, so only a damaged, living target
    /// shows one.
    /// </summary>
    protected override bool ShowWidget { get { return m_lastPercentage > 0f && m_lastPercentage < 1f; } }

    readonly Color StartColor = new Color(1f, 0.5f, 0f, 1f);
    readonly Color EndColor = new Color(0f, 1f, 0.7f, 1f);

    float m_lastPercentage = 0f;

    public override void Initialize(Transform target)
    {
        base.Initialize(target);

        Debug.Assert(m_rectTransform != null);
        Debug.Assert(m_healthBarImage != null);
    }

    public void SetBarWidth(float barWidth)
    {
        m_rectTransform.sizeDelta = m_rectTransform.sizeDelta.SetVector2X(barWidth);
        m_healthBarImage.rectTransform.sizeDelta = m_healthBarImage.rectTransform.sizeDelta.SetVector2X(barWidth);
    }

    public void UpdateHealth(float healthPercentage)
    {
        // The new value is compared before m_lastPercentage is overwritten; since that field
        // starts at 0, the first update never flashes.
        if (healthPercentage < m_lastPercentage)
        {
            StartCoroutine(FlashOverlay(1f, 0f, 0.1f));
        }
        m_lastPercentage = healthPercentage;

        // Fill width is the container width times the fraction: a container 120 wide at 0.25 gives
        // 30.
        m_healthBarImage.rectTransform.sizeDelta = m_healthBarImage.rectTransform.sizeDelta.SetVector2X(m_rectTransform.sizeDelta.x * healthPercentage);        
        m_overlayImage.rectTransform.sizeDelta = m_overlayImage.rectTransform.sizeDelta.SetVector2X(m_healthBarImage.rectTransform.sizeDelta.x);
        m_healthBarImage.color = Color.Lerp(StartColor, EndColor, healthPercentage);
    }

    IEnumerator FlashOverlay(float fromAlpha, float toAlpha, float timeSeconds)
    {
        Timer timer = new Timer(timeSeconds);
        Color color = m_overlayImage.color;
        // Alpha moves from fromAlpha toward toAlpha once per frame until the timer runs out.
        while (!timer.HasElapsed)
        {
            color.a = Mathf.Lerp(fromAlpha, toAlpha, timer.Progress01);
            m_overlayImage.color = color;
            yield return new WaitForEndOfFrame();
        }
    }
}
