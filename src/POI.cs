/*
 * UI marker component holding its icon, label and recolorable graphics, plus two settings blocks
 * that relate distance from the camera to a scale and to an alpha. Each block has an enable flag,
 * a distance range (10 to 50 by default) and values for the near and far ends, scale shrinking
 * from 1 to 0.3 and alpha fading from 1 to 0.3 by default. Awake adds a CanvasGroup when none is
 * assigned, so CanvasGroup is set from then on.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI point of interest component class.
/// </summary>
public class POI : MonoBehaviour
{
	public CanvasGroup CanvasGroup;
	public Image		    Icon;
	public Text		    Label;
	public Graphic[]	ColorableElements = new Graphic[0];

    [System.Serializable]
    public class DistanceScaleData
    {
        public bool DoDistanceScaling;

        [Header("Distance")]
        public float MinDistance = 10f;
        public float MaxDistance = 50f;

        [Header("Scale")]
        [Tooltip("The scale to use when the POI is at its minimum distance from the camera")]
        public float MinDistanceScale = 1f;

        [Tooltip("The scale to use when the POI is at its maximum distance from the camera")]
        public float MaxDistanceScale = 0.3f;
    }

    [System.Serializable]
    public class DistanceAlphaData
    {
        public bool DoDistanceAlpha;

        [Header("Distance")]
        public float MinDistance = 10f;
        public float MaxDistance = 50f;

        [Header("Scale")]
        [Tooltip("The scale to use when the POI is at its minimum distance from the camera")]
        [Range(0, 1)]
        public float MinDistanceAlpha = 1f;

        [Tooltip("The scale to use when the POI is at its maximum distance from the camera")]
        [Range(0, 1)]
        public float MaxDistanceAlpha = 0.3f;
    }

    public DistanceScaleData DistanceScaling = new DistanceScaleData();
    public DistanceAlphaData DistanceAlpha = new DistanceAlphaData();

    void Awake()
    {
        if (CanvasGroup == null)
        {
            CanvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }
}
