/*
 * Lets an Animation play, queue or cross-fade a clip object: each call first registers the clip
 * under its own name, then plays it by that name.
 */
using UnityEngine;

public static class AnimationHelper
{
	public static void Play(this Animation animation, AnimationClip clip)
	{
		AddClipDistinct(animation, clip);
		animation.Play(clip.name);
	}

	public static void PlayQueued(this Animation animation, AnimationClip clip)
	{
		AddClipDistinct(animation, clip);
		animation.PlayQueued(clip.name);
	}

	public static void CrossFade(this Animation animation, AnimationClip clip, float fadeLength = 0.3f) 
	{
		AddClipDistinct(animation, clip);
		animation.CrossFade(clip.name, fadeLength);
	}

	public static void AddClipDistinct(this Animation animation, AnimationClip clip)
	{
		// A clip already stored under this name wins, so a different clip with the same name is
		// not added.
		if (animation.GetClip(clip.name))
			return;
		animation.AddClip(clip, clip.name);
	}
}
