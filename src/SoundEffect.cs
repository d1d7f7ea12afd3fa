using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using Roost;
using Debug = Roost.Debug;
using System.Linq; 

[CreateAssetMenu(menuName="Audio/Sound Effect")]
public class SoundEffect : DatabaseScriptableObject
{
    public const float DefaultLengthSeconds = 6.0f;

    [Tooltip("If this clip is set, it will ALWAYS be used.")]
    public AudioClip Clip;
    [Tooltip("Mixer group used for 2D audio ")]
    public AudioMixerGroup MixerGroup;
    [Tooltip("Audio prefab used for instances of 3D audio")]
    public AudioSource AudioSourcePrefab;
    public bool Looping;
    public float DelaySeconds;
    [Tooltip("If Clip isn't set, the audio clip will be chosen randomly from this list.")]
    public AudioClip[] RandomClips = new AudioClip[0];
    [Tooltip("If this sound effect is played as 3D audio, all of these secondary Sound Effects will ALSO be triggered.  Use this carefully!!!")]
    public SoundEffect[] Secondary3DSoundEffects = new SoundEffect[0];

    public float Volume = 1.0f;
    [Tooltip("Text used for subtitles")]
    public string Message = string.Empty;

    [Header("Ambient Sounds")]
    public float AmbientFadeInTimeSeconds = 1.0f;
    public float AmbientFadeOutTimeSeconds = 1.0f;

    /// <summary>
    /// Falls back to 6 s when only RandomClips are set, because the random clip is not picked until
    /// setup.
    /// </summary>
    public float LengthSeconds
    {
        get
        {
            if (Clip != null)
            {
                return Clip.length;
            }
            return DefaultLengthSeconds;
        }
    }

    /// <summary>
    /// Spawns one instance for the effect and one for each reachable secondary, depth first.
    /// Returns the effect's own instance, or null for a null effect.
    /// </summary>
    public static AudioSource Create3DAudioInstance(SoundEffect soundEffect, Vector3 position, Transform parent = null)
    {
        if (soundEffect == null)
        {
            UnityEngine.Debug.LogWarning("Cannot play null SoundEffect!");
            return null;
        }

        AudioSource firstSource = null;

        //push soundEffect and its secondaries onto our effect stack: depth first, as the chain of parents below needs
        Stack<SoundEffect> thingsToPlay = new Stack<SoundEffect>();
        thingsToPlay.Push(soundEffect);


        //determine how many levels of recursion we need, and ensure that we don't have any cycles in our graph of secondary sound
        Stack<SoundEffect> stackOfSounds = new Stack<SoundEffect>();
        while (thingsToPlay.Count > 0)
        {
            SoundEffect currentEffect = thingsToPlay.Pop();
            Debug.Assert(currentEffect != null);
            // Unwinds the stack to the nearest effect that lists currentEffect as a secondary,
            // leaving the chain of parents for the cycle check below.
            while (stackOfSounds.Count > 0 && !stackOfSounds.Peek().Secondary3DSoundEffects.Contains(currentEffect))
            {
                //The top sound effect in our stack (since SOMEONE uses this effect) does not have currentEffect as a secondary
                //remove it from the stack.
                stackOfSounds.Pop();
            }

            stackOfSounds.Push(currentEffect);

            for (int iSecondary = 0; iSecondary < currentEffect.Secondary3DSoundEffects.Length; ++iSecondary)
            {
                SoundEffect secondary = currentEffect.Secondary3DSoundEffects[iSecondary];
                // Null entries are skipped. An effect already in the current chain is not enqueued
                // again, so A→B→A cannot loop forever.
                if (secondary == null || stackOfSounds.Contains(secondary))
                {
                    continue;
                }

                thingsToPlay.Push(secondary);
            }

            AudioSource audioSourcePrefab = currentEffect.AudioSourcePrefab;
            if (audioSourcePrefab == null)
            {
                audioSourcePrefab = GameManager.Instance.GameplayDatabase.SoundEffectDatabase.Default3DAudioSource;
                Debug.Assert(audioSourcePrefab != null);
            }

            // Every instance uses the caller's position and parent.
            AudioSource instance = Util.InstantiatePrefab<AudioSource>(audioSourcePrefab, position, Quaternion.identity, parent);
            Debug.Assert(instance != null);
            SetupAudioSource(instance, currentEffect);

            if (firstSource == null)
            {
                firstSource = instance;
            }
        }

        return firstSource;
    }

    /// <summary>
    /// Clip takes priority over RandomClips. With neither set, the source keeps its existing clip.
    /// The mixer group only overrides when one is set. A source that is already playing is not
    /// restarted.
    /// </summary>
    public static void SetupAudioSource(AudioSource audioSource, SoundEffect soundEffect)
    {
        Debug.Assert(audioSource != null);
        Debug.Assert(soundEffect != null);

        if (soundEffect.Clip != null)
        {
            audioSource.clip = soundEffect.Clip;
        }
        else if (soundEffect.RandomClips.Length > 0)
        {
            audioSource.clip = soundEffect.RandomClips[Random.Range(0, soundEffect.RandomClips.Length)];
        }

        audioSource.volume = soundEffect.Volume;
        audioSource.loop = soundEffect.Looping;

        if (soundEffect.MixerGroup != null)
        {
            audioSource.outputAudioMixerGroup = soundEffect.MixerGroup;
        }

        if (!audioSource.isPlaying)
        {
            audioSource.PlayDelayed(soundEffect.DelaySeconds);
        }
    }
}
