/*
 * A pooled dive effect that sets global shader values: the dive position, an impact factor, and a
 * progress value eased from 0 to 1 over DURATION. One static coroutine is shared, so a new dive
 * stops the previous animation. It also enables one of several effect objects, chosen by the
 * strength of the impact.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaterDive : PooledEffect
{
    private const float DURATION = 1.5f;

    private static Coroutine diveShaderRoutine;

    [SerializeField]
    private List<GameObject> effectLevels;

    public static void Reset()
    {
        Shader.SetGlobalFloat("_DiveFactor", 0.0f);
    }

    public void Initialize(float impactFactor)
    {
        Shader.SetGlobalVector("_DivePosition", transform.position);

        Shader.SetGlobalFloat("_DiveFactor", impactFactor);
        Shader.SetGlobalFloat("_DiveProgress", 0.0f);

        if (diveShaderRoutine != null)
        {
            CoroutineHelper.Stop(diveShaderRoutine);
        }

        diveShaderRoutine = CoroutineHelper.Start(DiveOverTime());

        effectLevels.ForEach(x => x.SetActive(false));
        // impactFactor is expected in 0 to 1. With 3 levels, 0.5 gives floor(1.4985) = 1 and 1.0
        // gives floor(2.997) = 2; the 0.999 keeps 1.0 in range.
        effectLevels[Mathf.FloorToInt(impactFactor * effectLevels.Count * 0.999f)].SetActive(true);
    }

    private IEnumerator DiveOverTime()
    {
        float time = 0;

        while (time < DURATION)
        {
            time += Time.deltaTime;
            var progress = time / DURATION;
            var easedProgress = EasingHelper.EaseOutSine(progress);

            Shader.SetGlobalFloat("_DiveProgress", easedProgress);
            yield return new WaitForEndOfFrame();
        }

        // Pins progress to exactly 1, since the last step in the loop can land above it.
        Shader.SetGlobalFloat("_DiveProgress", 1.0f);
    }
}
