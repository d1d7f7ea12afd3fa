/*
 * Persistent singleton that owns the main UI canvas. It instantiates panels and widgets, exposes
 * inspector-set overlay transforms and sound and alert tables, plays one-shot sounds, and fades a
 * full-screen curtain. Panels from CreatePanel are tracked until handed back to DestroyPanel,
 * while widgets from CreateWidget are left to the caller. Each sound uses its own AudioSource
 * added to this GameObject through an SFXHandle. PlaySoundEffect releases the source after the
 * clip length plus delay, but handles from CreateSFXHandle must be released by whoever asked for
 * them.
 */
using Roost;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = Roost.Debug;

[PersistantSingleton]
public class UIManager : Singleton_MonoBehaviour<UIManager>
{
    #region SerializedFields
    [SerializeField]
    private PanelDatabase m_panelDatabase = null;

    [SerializeField]
    private Transform m_panelTransform = null;

    [SerializeField]
    private CanvasGroup m_poiCanvasGroup = null;

    [SerializeField]
    private Transform m_microprogressionPanelTransform = null;

    [SerializeField]
    private Transform m_scoreboardOverlayTransform = null;

    [SerializeField]
    private Transform m_modalOverlayTransform = null;

    [SerializeField]
    private Transform m_loadingScreenTransform = null;

    [SerializeField]
    private UISoundsDatabase m_uiSounds;

    [SerializeField]
    private UIAlertDatabase m_uiAlerts;

    [SerializeField]
    private CanvasGroup m_canvasGroup = null;

    [SerializeField]
    private CanvasGroup m_curtainCanvasGroup = null;
    #endregion

    #region Types
    [Serializable]
    public class UISoundsDatabase
    {
        public SoundEffect AuraGained;
        public SoundEffect AuraActivated;
        public SoundEffect AuraDeactivated;
        public SoundEffect LockActivated;
        public SoundEffect LockDeactivated;
        public SoundEffect ShieldRechargeBegin;
        public SoundEffect ShieldRechargeLoop;
        public SoundEffect ShieldRechargeComplete;
        public SoundEffect ShieldDepleted;
        public SoundEffect ShieldDepletedLoop;
        public SoundEffect MenuOpened;
        public SoundEffect MenuClosed;
        public SoundEffect CursorMove;
        public SoundEffect UpgradeAcquired;
        public SoundEffect Error;
        public SoundEffect LevelUp;
        public SoundEffect MenuSelect;
    }

    /// <summary>
    /// Pairs one AudioSource with the SoundEffect it plays. Release destroys that source, so the
    /// handle cannot play again afterwards.
    /// </summary>
    public class SFXHandle
    {
        public SFXHandle(AudioSource audioSource, SoundEffect soundEffect)
        {
            Debug.Assert(audioSource != null);
            Debug.Assert(soundEffect);

            m_audioSource = audioSource;
            m_soundEffect = soundEffect;
        }

        /// <summary>
        /// Setting true replays through Play, and setting false stops the source only if it is
        /// playing.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return m_audioSource.isPlaying;
            }
            set
            {
                if (value)
                {
                    this.Play();
                }
                else
                {
                    this.Stop();
                }
            }
        }

        public float LengthSeconds
        {
            get
            {
                // For example, a 2 s clip with a 0.5 s delay gives 2.5 s, which is how long
                // PlayAudioClip_Coroutine waits before releasing.
                return m_soundEffect.Clip.length + m_soundEffect.DelaySeconds;
            }
        }

        public void Play()
        {
            SoundEffect.SetupAudioSource(m_audioSource, m_soundEffect);
        }

        public void Stop()
        {
            if (m_audioSource.isPlaying)
            {
                m_audioSource.Stop();
            }
        }

        public void Release()
        {
            // Destroys only the AudioSource component, not the UIManager GameObject it was added
            // to.
            GameObject.Destroy(m_audioSource);
        }

        private readonly SoundEffect m_soundEffect;
        private readonly AudioSource m_audioSource;
    }

    [Serializable]
    public class UIAlertDatabase
    {
        public AlertMessage NotEnoughSpecial;
        public AlertMessage PlayerDied;
    }
    #endregion

    #region Public
    public PanelDatabase PanelPrefabs
    {
        get { return m_panelDatabase; }
    }

    public Transform MicroprogressionPanelTransform
    {
        get { return m_microprogressionPanelTransform; }
    }

    public Transform ScoreboardOverlayTransform
    {
        get { return m_scoreboardOverlayTransform; }
    }

    public Transform ModalOverlayTransform
    {
        get { return m_modalOverlayTransform; }
    }

    public Transform LoadingScreenTransform
    {
        get { return m_loadingScreenTransform; }
    }

    public UISoundsDatabase UISounds
    {
        get { return m_uiSounds; }
    }

    public UIAlertDatabase UIAlerts
    {
        get { return m_uiAlerts; }
    }

    public CanvasGroup CanvasGroup
    {
        get { return m_canvasGroup; }
    }

    public CanvasGroup POICanvasGroup
    {
        get { return m_poiCanvasGroup; }
    }

    public Canvas GetCanvas()
    {
        return GetComponent<Canvas>();
    }

    /// <summary>
    /// Parenting with worldPositionStays false keeps the prefab's local layout under the panel
    /// root. Recording the instance lets DestroyPanel check it.
    /// </summary>
    public T CreatePanel<T>(T panelPrefab) where T : Panel
    {
        Debug.Assert(m_panelTransform != null);
        Debug.Assert(panelPrefab != null);

        GameObject go = GameObject.Instantiate(panelPrefab.gameObject);
        go.transform.SetParent(m_panelTransform, false);

        T instance = go.GetComponent<T>();
        Debug.Assert(instance != null);

        m_currentPanels.Add(instance);

        return instance;
    }

    /// <summary>
    /// Unlike CreatePanel, the widget is not tracked, and the caller must destroy it.
    /// </summary>
    public T CreateWidget<T>(T widgetPrefab, Transform parent) where T : UnityEngine.Component
    {
        Debug.Assert(parent != null);
        Debug.Assert(widgetPrefab != null);

        GameObject go = GameObject.Instantiate(widgetPrefab.gameObject);
        go.transform.SetParent(parent, false);

        T instance = go.GetComponent<T>();
        Debug.Assert(instance != null);

        return instance;
    }

    /// <summary>
    /// Accepts only panels made by CreatePanel. The list entry is removed before Destroy, which
    /// itself takes effect at the end of the frame.
    /// </summary>
    public void DestroyPanel(Panel panel)
    {
        Debug.Assert(panel != null);
        Debug.Assert(m_currentPanels.Contains(panel));

        m_currentPanels.Remove(panel);

        Destroy(panel.gameObject);

        Debug.Assert(!m_currentPanels.Contains(panel));
    }

    public SFXHandle CreateSFXHandle(SoundEffect soundEffect)
    {
        Debug.Assert(soundEffect != null);

        // Each handle adds a new AudioSource to this GameObject, so overlapping sounds do not cut
        // each other off.
        AudioSource source = this.gameObject.AddComponent<AudioSource>();
        return new SFXHandle(source, soundEffect);
    }

    public void PlaySoundEffect(SoundEffect soundEffect)
    {
        // A null effect or a missing clip is logged and skipped instead of asserting, so an unset
        // database entry does not stop the caller.
        if (soundEffect == null)
        {
            UnityEngine.Debug.LogWarning("Cannot play null SoundEffect!");
            return;
        }

        if (soundEffect.Clip == null)
        {
            UnityEngine.Debug.LogWarning(string.Format("Cannot play SoundEffect {0} with null clip!", soundEffect.name));
            return;
        }

        StartCoroutine(PlayAudioClip_Coroutine(soundEffect));
    }

    // Providing this as a tool for other classes to set the curtain alpha as they see fit.
    public void SetCurtainAlpha(float alpha)
    {
        Debug.Assert(m_curtainCanvasGroup != null);

        m_curtainCanvasGroup.alpha = alpha;
    }

    /// <summary>
    /// Stopping the keeper's coroutines first lets a new fade replace one in progress, starting
    /// from whatever alpha had been reached.
    /// </summary>
    public void FadeCurtainAlpha(float finalAlpha, float fadeTimeSeconds)
    {
        m_curtainCoroutineKeeper.StopAllCoroutines();
        m_curtainCoroutineKeeper.StartCoroutine(FadeCurtainAlpha_Coroutine(finalAlpha, fadeTimeSeconds));
    }
    #endregion

    #region Private
    private void Awake()
    {
        InitializeSingletonInstance(this);

        Debug.Assert(m_canvasGroup != null);
        Debug.Assert(m_poiCanvasGroup != null);

        // Curtain fades run on a separate keeper, so stopping them does not cancel sound
        // coroutines running on this component.
        m_curtainCoroutineKeeper = CoroutineKeeper.Create();
    }

    private IEnumerator PlayAudioClip_Coroutine(SoundEffect soundEffect)
    {
        SFXHandle handle = this.CreateSFXHandle(soundEffect);
        handle.Play();

        yield return new WaitForSeconds(handle.LengthSeconds);

        handle.Release();
    }

    private IEnumerator FadeCurtainAlpha_Coroutine(float finalAlpha, float fadeTimeSeconds)
    {
        Debug.Assert(m_curtainCanvasGroup != null);

        Timer fadeTimer = new Timer(fadeTimeSeconds);
        // Interpolates linearly from the alpha at the start. Fading from 0 to 1 gives 0.5 when
        // Progress01 is 0.5.
        float initialAlpha = m_curtainCanvasGroup.alpha;

        while (!fadeTimer.HasElapsed)
        {
            m_curtainCanvasGroup.alpha = initialAlpha + (finalAlpha - initialAlpha) * fadeTimer.Progress01;
            yield return new WaitForEndOfFrame();
        }

        // Sets the exact target after the loop, since the last frame may end with progress short
        // of 1.
        m_curtainCanvasGroup.alpha = finalAlpha;
    }
    #endregion

    #region Private Fields
    /// <summary>
    /// Holds only the panels made by CreatePanel, which DestroyPanel asserts against.
    /// </summary>
    private List<Panel> m_currentPanels = new List<Panel>();
    private CoroutineKeeper m_curtainCoroutineKeeper;
    #endregion
}
