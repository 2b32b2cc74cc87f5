/*
 * Fades the global shader value _FinishOpacity: ShowFinish stops any running fade and sets it to
 * 1, while HideFinish starts a coroutine that lowers it to 0 over one second. The static
 * hideRoutine links them, so showing cancels a pending hide.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "PriteTix/Level Finish", order = 100)]
public class LevelFinish : ScriptableObject
{
	#region Fields
	[SerializeField]
	public List<LevelChunk> LevelChunks;

	private static Coroutine hideRoutine;
	#endregion

	#region Static
	public static void ShowFinish()
	{
		CoroutineHelper.Stop(hideRoutine);
		Shader.SetGlobalFloat("_FinishOpacity", 1f);
	}

	public static void HideFinish(bool instant)
	{
		hideRoutine = CoroutineHelper.Start(HideFinishOverTime());
	}

	private static IEnumerator HideFinishOverTime()
	{
		var time = 0f;
		var duration = 1f;

		while (time < duration)
		{
			// Unscaled time keeps the fade going even when the game's time scale is slowed or
			// zero.
			time += Time.unscaledDeltaTime;
			var progress = Mathf.Clamp01(time / duration);
			Shader.SetGlobalFloat("_FinishOpacity", 1f - progress);
			yield return new WaitForEndOfFrame();
		}

		Shader.SetGlobalFloat("_FinishOpacity", 0f);
	}
	#endregion
}
