/*
 * Credits screen references: its Animation, music track, scrolling transform, and the normal and
 * easter-egg credit clips.
 */
using UnityEngine;

public class CreditsWidget : MonoBehaviour
{
	public Animation	Animation;
	public MusicTrack	Music;
	public Transform	ScrollingNonLayoutTransform;
    public AnimationClip CreditsAnimation;
    public AnimationClip CreditsAnimationEasterEgg;
}
