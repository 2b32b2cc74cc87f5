/*
 * Places this object ahead of the parent plane along its velocity. Each frame it sends that
 * position and a glide factor to shaders. The glide factor is a smoothed water level multiplied by
 * a speed factor. When the object is destroyed, the factor is tweened back to 0 over 0.4 seconds.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public class WaterGlide : MonoBehaviour
{
    [SerializeField]
    private float distance;
    [SerializeField]
    private float waterLevelDelay;
    [SerializeField]
    private float speedMin;
    [SerializeField]
    private float speedMax;

    private PlaneController planeController;

    private float previousWaterLevelFactor;

    public static void Reset()
    {
        Shader.SetGlobalFloat("_GlideFactor", 0);
    }

    private void Awake()
    {
        // A PlaneController must exist in the parents, because Update uses it without a check.
        planeController = GetComponentInParent<PlaneController>();
    }

    private void OnDestroy()
    {
        DOTween.To(GetGlideFactor, SetGlideFactor, 0.0f, 0.4f);
    }

    private void Update()
    {
        transform.localPosition = planeController.Speed.normalized * distance;
        Shader.SetGlobalVector("_GlidePosition", transform.position);

        float waterLevelFactor = planeController.PlanePhysics.WaterLevel;
        // waterLevelDelay is the weight kept from the previous frame. At 0 there is no smoothing;
        // at 0.9 each frame adds only 10% of the new level.
        float delayedWaterLevelFactor = Mathf.Lerp(waterLevelFactor, previousWaterLevelFactor, waterLevelDelay);
        previousWaterLevelFactor = delayedWaterLevelFactor;

        // For example, with speedMin 2 and speedMax 6, a speed of 4 gives 0.5. Speeds below 2 give
        // 0 and speeds above 6 give 1.
        float speedFactor = Mathf.Clamp01((planeController.Speed.magnitude - speedMin) / (speedMax - speedMin));

        SetGlideFactor(delayedWaterLevelFactor * speedFactor);
    }

    private float GetGlideFactor()
    {
        return Shader.GetGlobalFloat("_GlideFactor");
    }

    private void SetGlideFactor(float value)
    {
        Shader.SetGlobalFloat("_GlideFactor", value);
    }
}
