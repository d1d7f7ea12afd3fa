/*
 * Shows an android's spawn and death as a dissolve on a separate set of digitized renderers,
 * fading the _TintColor alpha on their materials while m_characterFX hides the normal character
 * visuals. Spawn fades the digitized meshes in and waits for that fade. It then swaps back to the
 * normal visuals and plays a burst and dust. The death sequence swaps the other way and starts a
 * fade out without yielding on it.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;
using Object = UnityEngine.Object;

#endregion

public abstract class Android : GrimmCharacter
{
    [SerializeField]
    [Header("Android")]
    Renderer[] m_digitizedMeshes;

    [SerializeField]
    Transform m_deathBurstEffect;
    [SerializeField]
    Transform m_spawnBurstEffect;

    float m_spawnFadeTime = 0.6f;
    float m_deathFadeTime = 1.5f;

    /// <summary>
    /// Null entries in the inspector array are skipped, so an empty slot does not stop the other
    /// renderers from toggling.
    /// </summary>
    void SetDigitizedVisibility(bool state)
    {
        foreach (Renderer renderer in m_digitizedMeshes)
        {
            if (renderer != null)
            {
                renderer.enabled = state;
            }
        }
    }

    /// <summary>
    /// Each material gets the lerped alpha before each end-of-frame wait. The loop exits before
    /// writing ratio 1, so with inTime 0.6 and 0.2 s frames the alphas written are 0, 0.33 and 0.67
    /// of the way from 'from' to 'to'.
    /// </summary>
    IEnumerator Fade(float from, float to, float inTime)
    {
        float timer = 0.0f;

        while (timer < inTime)
        {
            foreach (Renderer renderer in m_digitizedMeshes)
            {
                if (renderer != null)
                {
                    foreach (Material mat in renderer.materials)
                    {
                        if (mat != null)
                        {
                            Color newColour = mat.GetColor("_TintColor");
                            newColour.a = Mathf.Lerp(from, to, timer / inTime);

                            mat.SetColor("_TintColor", newColour);
                        }
                    }
                }
            }

            yield return new WaitForEndOfFrame();
            timer += Time.deltaTime;
        }
    }

    protected override IEnumerator Spawn()
    {
        Debug.Assert(m_spawnAnimation != null);
        Debug.Assert(m_spawnBurstEffect != null);
        Debug.Assert(m_digitizedMeshes.Length > 0);

        StopAndCrossFadeAnimation(m_spawnAnimation, 0.15f);

        m_characterFX.SetVisibility(false);
        yield return m_abilityCoroutineKeeper.StartCoroutine(Fade(0f, 1f, m_spawnFadeTime));
        SetDigitizedVisibility(false);
        m_characterFX.SetVisibility(true);

        Util.InstantiatePrefab(m_spawnBurstEffect, GetBodyPoint(BodyPoint.Top), transform.rotation);

        yield return new WaitForSeconds(0.85f);
        FXManager.Instance.LandDust(transform);
        yield return new WaitForSeconds(0.3f);
    }

    protected override IEnumerator DeathSequence_Coroutine()
    {
        Debug.Assert(m_baseAnimations.Death != null);
        Debug.Assert(m_deathBurstEffect != null);

        yield return new WaitForEndOfFrame();

        m_characterFX.DeathSound();

        Push(PushState.Forward, -2.5f);

        m_characterFX.SetVisibility(false);
        SetDigitizedVisibility(true);
        StopAndCrossFadeAnimation(m_baseAnimations.Death, 0.1f);
        // The fade runs on its own keeper and is not yielded, so the burst below spawns in the
        // same frame the fade begins.
        m_deathCoroutineKeeper.StartCoroutine(Fade(1.0f, 0.0f, m_deathFadeTime));

        Util.InstantiatePrefab(m_deathBurstEffect, GetBodyPoint(BodyPoint.Top), transform.rotation);

        // Waits out the fade, so the dissolve has finished when the sequence ends.
        yield return new WaitForSeconds(m_deathFadeTime);
    }
}
