using UnityEngine;
using System.Collections;
using Roost;
using System.Collections.Generic;
using Debug = Roost.Debug;

/// <summary>
/// Per-character visual and audio effects: visibility, sounds, dash trails, shell ejection, combat
/// text and the dissolving death.
/// </summary>
public class CharacterFX : EntityComponent<BaseEntity>
{
	[System.Serializable]
	public class Body
	{
		public Transform root;
		public BodyStutter bodyStutter;
		public Transform[] feet = new Transform[0];
		public Transform[] hands = new Transform[0];
	}

	public Body BodyParts { get { return m_bodyParts; } }

	public float GrimmDeathFadeTime { get { return m_grimmDeathFadeTime; } }

	[System.Serializable]
	public class Sounds
	{
		public SoundEffect Death;
		public SoundEffect Hit;
		public SoundEffect GuardedHit;
	}

	private const float FlashTime = 0.075f;

	private const string MaterialProperty_OverlayColor = "_OverlayColor";

	private const float kCharacterVoiceFadeTimeSeconds = 0.25f;

	private const float AnimationSoundVolume = 0.25f;

	[SerializeField] private Animation m_animation = null;
	[SerializeField] private Transform m_dashTrail = null;

	[SerializeField] [Header("Sound Effects")]
	private Sounds m_sounds = new Sounds();

	[SerializeField] [Header("Body/Mesh")]
	private Renderer[] m_meshes = new Renderer[0];

	[SerializeField] private Body m_bodyParts = new Body();

	[SerializeField] [Header("Dash Trails")]
	private Transform[] m_dashTrailParents = new Transform[0];

	[SerializeField] [Header("Misc.")]
	private Rigidbody m_gunShellPrefab = null;

	[SerializeField] private float m_grimmDeathFadeTime = 2.0f;
	[SerializeField] private Color m_grimmDeathColor = new Color(0.5f, 0.3f, 0, 1);
	[SerializeField] private Texture2D m_grimmFadeTexture;

	private AudioSource m_charSource;

	protected override void Awake()
	{
		base.Awake();

		Debug.Assert(m_animation != null);

		// Needs m_animation to be assigned, which the assert above checks.
		CheckAltIdle();
	}

	protected void Start()
	{
		SetVisibility(true);
	}

	/// <summary>
	/// Used by Animation Events in future NetManager animations.
	/// </summary>
	private void StepCall(float footNumber)
	{
	}

	/// <summary>
	/// Used by Animation Event to play voice lines.
	/// </summary>
	private void CallSound()
	{
	}

	/// <summary>
	/// Used by Animation Events to determine whether or not the character should be using their unique idle or their standard one.
	/// </summary>
	private void CheckAltIdle()
	{
		// Characters without an "Idle Alt" state get no event. Those with one must also have an
		// "Idle" state, because its clip length sets the event time.
		if (m_animation["Idle Alt"] != null)
		{
			AnimationEvent e = new AnimationEvent();
			e.time = m_animation["Idle"].clip.length;
			// RequireReceiver logs an error if nothing on this object implements AddIdleTimer.
			e.messageOptions = SendMessageOptions.RequireReceiver;
			e.functionName = "AddIdleTimer";
			m_animation.clip.AddEvent(e);
		}
	}

	/// <summary>
	/// Unable to use empties because prefab cannot be selected in animator. Easier to just spawn gun shell at specific moment.
	/// </summary>
	public void EjectShell(Vector3 spawnPosition)
	{
		Debug.Assert(m_gunShellPrefab != null);
		// The shell keeps the prefab's own rotation and has no parent, so it is left behind in the
		// world. The push below uses the integer overload of Random.Range, which gives a force
		// from 5 to 14.
		Rigidbody shell = Roost.Util.InstantiatePrefab<Rigidbody>(m_gunShellPrefab, spawnPosition, m_gunShellPrefab.transform.rotation, null);
		Debug.Assert(shell != null);

		// Force Push Gunpowder
		shell.AddExplosionForce(Random.Range(5, 15), transform.position, 5.0f, 3.0f);
	}

	/// <summary>
	/// Meshes end up enabled only if visible is true, ShowCharacters is on, and this is not the
	/// local player while HidePlayerCharacter is set.
	/// </summary>
	public void SetVisibility(bool visible)
	{
		// Should the object be hidden?
		bool shouldBeHidden = !GlobalSettings.ShowCharacters
			|| GlobalSettings.HidePlayerCharacter
				&& m_base != null
				&& m_base == GameManager.Instance.LocalPlayer;

		foreach (Renderer mesh in m_meshes)
		{
			mesh.enabled = visible && !shouldBeHidden;
		}
	}

	private IEnumerator ScaleCharacter(Vector3 newScale, float duration)
	{
		Vector3 currentScale = transform.localScale;

		float timer = 0.0f;
		// duration is in seconds. The last step may overshoot 1, but Lerp clamps it, so
		// the scale ends exactly at newScale. With duration <= 0 nothing changes.
		while (timer < duration)
		{
			timer += Time.deltaTime;
			transform.localScale = Vector3.Lerp(currentScale, newScale, timer / duration);
			yield return new WaitForEndOfFrame();
		}
	}

	private IEnumerator PopScale(Vector3 newScale, float duration)
	{
		Vector3 currentScale = transform.localScale;

		// Yielding the nested coroutine waits for it to finish, so the pop takes 2 × duration and
		// returns to the scale captured at the start.
		yield return ScaleCharacter(newScale, duration);
		yield return ScaleCharacter(currentScale, duration);
	}

	public void QuickStutter()
	{
		if (m_bodyParts != null && m_bodyParts.bodyStutter != null)
		{
			m_bodyParts.bodyStutter.QuickStutter();
		}
	}

	/// <summary>
	/// Gives a temporary focal effect to the camera on only the client's computer.
	/// Used on heavy hits for debuffing, but can be used for other situations as well.
	/// </summary>
	public void FocalPop(float newFocal, float time)
	{
		if (m_base.IsControlledLocally)
		{
			UnityEngine.Debug.Log("Camera focal pop temporarily disabled!");
		}
	}

	/// <summary>
	/// Sets a trail attached to the feet when dashing
	/// </summary>
	public void SetDashTrail()
	{
		// One trail per parent. Each trail is parented after spawning so it follows that
		// transform.
		foreach (Transform trailParent in m_dashTrailParents)
		{
			Transform trailInstance = FXManager.Instance.SpawnEffect(
				m_dashTrail, trailParent.position, trailParent.rotation);
			trailInstance.parent = trailParent;
		}
	}

	public void GrimmDeath()
	{
		// Runs on this component, so the fade stops if the object is deactivated or destroyed.
		StartCoroutine(GrimmDeath_Coroutine());
	}

	private IEnumerator GrimmDeath_Coroutine()
	{
		// Convert the materials
		foreach (Renderer renderer in m_meshes)
		{
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

			// Set the materials properly
			foreach (Material material in renderer.materials)
			{
				// Shader.Find returns null if the shader is not included in the build.
				material.shader = Shader.Find("Shader Forge/Death Clip");
				material.SetTexture("_DissolveTex", m_grimmFadeTexture);
				material.SetColor("_EmissiveColor", m_grimmDeathColor);
			}
		}

		// Interpolate the _Opacity value
		float timer = 0.0f;
		while (timer < m_grimmDeathFadeTime)
		{
			foreach (Renderer renderer in m_meshes)
			{
				foreach (Material material in renderer.materials)
				{
					// Example: with a fade time of 2, timer = 0.5 gives an opacity of 0.75. Timer
					// advances after the yield, so the first frame writes 1.
					material.SetFloat("_Opacity", Mathf.Lerp(1, 0, timer / m_grimmDeathFadeTime));
				}
			}
			yield return new WaitForEndOfFrame();
			timer += Time.deltaTime;
		}
	}

	/// <summary>
	/// Spawn a floating piece of text that fades out over time
	/// </summary>
	/// <param name="text">Text to display</param>
	/// <param name="startColor">Initial text color</param>
	/// <param name="endColor">Final text color</param>
	public void CombatText(string text, Color startColor, Color endColor)
	{
		// Determine where to start
		Vector3 textStartPosition = m_base.Center();
		// Requires a CharacterController on this object. Example: height 2 and scale y 1.5 start
		// the text 3 units above Center().
		textStartPosition.y += GetComponent<CharacterController>().height * transform.localScale.y;

		FXManager.Instance.CombatText(textStartPosition, text, startColor, endColor);
	}

	public void CharSourceSound(SoundEffect soundEffect)
	{
		// A null effect is ignored and leaves the current voice playing.
		if (soundEffect == null)
		{
			return;
		}

		// Kill an audio source if it exists
		if (m_charSource != null)
		{
			// Only one character voice exists at a time. A playing source is handed to the fade
			// coroutine, which keeps its own reference, so m_charSource can be cleared at once.
			if (m_charSource.isPlaying)
			{
				StartCoroutine(FadeAndDestroyCharacterAudioSource_Coroutine(m_charSource));
			}
			else
			{
				Destroy(m_charSource.gameObject);
			}

			m_charSource = null;
		}

		// Create a new instance and play it
		m_charSource = SoundEffect.Create3DAudioInstance(soundEffect, m_base.Center(), transform);
	}

	#region Entity Sounds

	public void DeathSound()
	{
		CharSourceSound(m_sounds.Death);
	}

	public void GuardedHitSound()
	{
		CharSourceSound(m_sounds.GuardedHit);
	}

	public void HitSound(bool guardedHitSound = false)
	{
		CharSourceSound(m_sounds.Hit);
	}

	private IEnumerator FadeAndDestroyCharacterAudioSource_Coroutine(AudioSource audioSource)
	{
		Debug.Assert(audioSource != null);
		float originalVolume = audioSource.volume;

		Timer timer = new Timer(kCharacterVoiceFadeTimeSeconds);
		while (!timer.HasElapsed)
		{
			audioSource.volume = (originalVolume * (1.0f - timer.Progress01));
			yield return null;
		}

		// The source's GameObject is destroyed once the fade timer has elapsed.
		Destroy(audioSource.gameObject);
	}

	#endregion // Entity Sounds

	/// <summary>
	/// Lazy iterator, so nothing is read until it is enumerated. It yields only materials that
	/// expose the property.
	/// </summary>
	private IEnumerable<Material> GetMaterialsWithProperty(string property)
	{
		foreach (Renderer renderer in m_meshes)
		{
			foreach (Material material in renderer.materials)
			{
				if (material.HasProperty(property))
				{
					yield return material;
				}
			}
		}
	}
}
