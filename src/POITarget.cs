/*
 * Keeps a marker widget on the UI canvas over a world-space target. The widget is created lazily
 * in Update while Show is on and a local player exists. It is destroyed when Show turns off, when
 * the override sprite is cleared, or when this component is disabled or destroyed; with
 * m_removeOnDeath set, the entity's death turns Show off. Each frame the target is projected
 * through the player camera to a canvas position, hidden while behind the camera, and scaled and
 * faded by distance.
 */
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

public class POITarget : MonoBehaviour
{
    [SerializeField] private Transform m_targetTransform;
    [SerializeField] private bool m_maintainTargetRelativePosition = false;
    [SerializeField] private bool m_showPOI = false;
    [SerializeField] private POI m_poiPrefab;
    [SerializeField] private string m_label = string.Empty;
    [SerializeField] private Color m_color = Color.white;
    [SerializeField] private bool m_removeOnDeath = true;

    private POI m_poi;
    private RectTransform m_poiRectTransform;
    private Camera m_camera;
    private Canvas m_canvas;
    private RectTransform m_canvasRectTransform;
    private Vector3 m_targetRelativePosition = Vector3.zero;
    private BaseEntity m_baseEntity;
    private Sprite m_overridePOISprite;

    public bool Show
    {
        get { return m_showPOI; }
        set { m_showPOI = value; }
    }

    public string Label
    {
        get { return m_label; }
        set { m_label = value; }
    }
    public void SetOverridePOISprite(Sprite overridePOISprite)
    {
        // The override is only ever written onto the icon, never undone, so clearing it destroys
        // the widget; the next Update rebuilds it from the prefab with its own icon.
        if (overridePOISprite == null && m_overridePOISprite != null)
        {
            RemovePOI();
        }

        m_overridePOISprite = overridePOISprite;
    }

    private void Awake()
    {
        Debug.Assert(m_targetTransform != null);
        // The offset is stored in world space, so with m_maintainTargetRelativePosition set the
        // target follows this object's movement but not its rotation.
        m_targetRelativePosition = m_targetTransform.position - transform.position;

        m_camera = GameManager.Instance.PlayerCamera.Camera;
        Debug.Assert(m_camera != null);

        m_canvas = UIManager.Instance.GetCanvas();
        Debug.Assert(m_canvas != null);

        m_canvasRectTransform = m_canvas.GetComponent<RectTransform>();
        Debug.Assert(m_canvasRectTransform != null);

        m_baseEntity = this.GetComponent<BaseEntity>();
        if (m_baseEntity != null)
        {
            m_baseEntity.event_OnKilled += OnTargetKilled;
        }
    }

    private void Update()
    {
        // Creation waits for a local player, so a marker set to show before one exists appears on
        // the first frame after.
        if (m_showPOI && m_poi == null && GameManager.Instance.LocalPlayer != null)
        {
            var poiToInstance = m_poiPrefab;
            if (poiToInstance == null)
            {
                // Falls back to the UI manager's shared POI prefab when none is assigned here.
                poiToInstance = UIManager.Instance.PanelPrefabs.POI;
            }
            
            m_poi = UIManager.Instance.CreateWidget<POI>(poiToInstance, UIManager.Instance.POICanvasGroup.transform);
            Debug.Assert(m_poi != null);

            foreach (var _graphic in m_poi.ColorableElements)
            {
                // Colour is applied once when the widget is built, while Label and the override
                // sprite are written every frame below.
                _graphic.color = m_color;
            }
            
            m_poiRectTransform = m_poi.GetComponent<RectTransform>();
            Debug.Assert(m_poiRectTransform != null);
        }

        if (!m_showPOI && m_poi != null)
        {
            RemovePOI();
        }

        if (m_poi != null)
        {
            Debug.Assert(m_poiRectTransform != null);

            if (m_poi.Label != null)
            {
                m_poi.Label.text = m_label;
            }

            if (m_overridePOISprite != null && m_poi.Icon != null)
            {
                m_poi.Icon.sprite = m_overridePOISprite;
            }

            if (m_maintainTargetRelativePosition)
            {
                m_targetTransform.position = transform.position + m_targetRelativePosition;
            }
            
            Vector3 poiScreenPos = m_camera.WorldToViewportPoint(m_targetTransform.position);
            // Viewport z is the distance in front of the camera, so a negative value means the
            // target is behind it and the marker is hidden; its position still updates.
            m_poi.gameObject.SetActive(poiScreenPos.z >= 0f);
            
            // Turns 0..1 viewport coordinates into an offset from the canvas centre; on a 1920 by
            // 1080 canvas, viewport (0.75, 0.5) gives (480, 0).
            Vector2 poiLocalPos = new Vector2(
                poiScreenPos.x * m_canvasRectTransform.sizeDelta.x - m_canvasRectTransform.sizeDelta.x * 0.5f,
                poiScreenPos.y * m_canvasRectTransform.sizeDelta.y - m_canvasRectTransform.sizeDelta.y * 0.5f);
            
            m_poiRectTransform.anchoredPosition = poiLocalPos;

            float distToTarget = Vector3.Distance(m_camera.transform.position, m_targetTransform.position);

            if (m_poi.DistanceScaling.DoDistanceScaling)
            {
                float t = Roost.Util.MapToRange01(distToTarget, m_poi.DistanceScaling.MinDistance, m_poi.DistanceScaling.MaxDistance);
                // Mathf.Lerp clamps t, so the scale stays between the widget's near and far
                // values.
                m_poi.transform.localScale = Vector3.one * Mathf.Lerp(m_poi.DistanceScaling.MinDistanceScale, m_poi.DistanceScaling.MaxDistanceScale, t);
            }

            if (m_poi.DistanceAlpha.DoDistanceAlpha)
            {
                float t = Roost.Util.MapToRange01(distToTarget, m_poi.DistanceAlpha.MinDistance, m_poi.DistanceAlpha.MaxDistance);
                m_poi.CanvasGroup.alpha = Mathf.Lerp(m_poi.DistanceAlpha.MinDistanceAlpha, m_poi.DistanceAlpha.MaxDistanceAlpha, t);
            }
        }
    }

    private void OnTargetKilled(
        BaseEntity victim, 
        BaseEntity attacker, 
        System.Collections.Generic.List<BaseEntity> assisters, 
        HitInfo hitInfo)
    {
        if (m_removeOnDeath)
        {
            // Only clears the flag; the next Update destroys the widget.
            m_showPOI = false;
        }
    }

    private void OnDisable()
    {
        // The widget lives under the POI canvas group rather than under this object, so it has to
        // be destroyed here or it would stay on screen.
        RemovePOI();
    }

    private void OnDestroy()
    {
        RemovePOI();
    }

    private void RemovePOI()
    {
        if (m_poi != null)
        {
            UnityEngine.Object.Destroy(m_poi.gameObject);
            m_poi = null;
        }
    }
}
