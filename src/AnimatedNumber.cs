/*
 * Shows an integer in a UI Text, either at once or counted between two values over a duration with
 * easing; starting a new count stops the running coroutine, so a stopped count never calls its
 * onDone.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AnimatedNumber : MonoBehaviour
{
	#region Inspector

	[SerializeField] private Text text;

	#endregion

	#region Variables

	private Coroutine routine;

	#endregion

	#region Functions

	public void Set(int value)
	{
		text.text = value.ToString();
	}

	public void Animate(int from, int to, float duration, EasingType ease, Action onDone = null)
	{
		if (routine != null)
		{
			StopCoroutine(routine);
		}

		routine = StartCoroutine(AnimateOverTime(from, to, duration, ease, onDone));
	}

	private IEnumerator AnimateOverTime(int from, int to, float duration, EasingType ease, Action onDone = null)
	{
		text.text = from.ToString();

		float time = 0f;
		while (time < duration)
		{
			time += Time.deltaTime;

			float progress = Mathf.Min(time / duration, 1f);
			float easedProgress = EasingHelper.Ease(ease, progress);

			float value = Mathf.Lerp(from, to, easedProgress);
			// Rounding up shows 1 as soon as a count from 0 to 10 moves at all; the exact target
			// is written after the loop.
			int intValue = Mathf.CeilToInt(value);
			text.text = intValue.ToString();

			yield return new WaitForEndOfFrame();
		}

		text.text = to.ToString();

		if (onDone != null)
		{
			onDone();
		}
	}

	#endregion
}
