/*
 * A pooled splash that stays hidden until its start delay runs out, then shows its particles and
 * joins a shared count. The first counted splash starts a looping wind sound, and the last one to
 * leave stops it. The inherited maxDuration is set to the delay plus the splash duration.
 */
using UnityEngine;

public class WaterSurfaceSplash : PooledEffect
{
    private const string SPLASH_WIND_SOUND_ID = "water_surface_splash";

    private static int instanceCount = 0;

    [Header("Resources")]

    [SerializeField]
    private AudioSource waterSplashWindSound;

    [Header("References")]

    [SerializeField]
    private GameObject particlesContainer;

    [Header("Settings")]

    [SerializeField]
    private float splashDuration;

    private bool isCounted;
    private float timeTillEffect;

    public void Initialize(float startDelay)
    {
        timeTillEffect = startDelay;
        particlesContainer.SetActive(false);
        maxDuration = (startDelay + splashDuration);
        // Resets the count flag for pooled reuse, so a reused splash can be counted again.
        isCounted = false;
    }

    private void OnDisable()
    {
        RemoveInstanceCount();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        RemoveInstanceCount();
    }

    protected override void Update()
    {
        base.Update();

        // A start delay of zero or less skips the countdown branch, so the particles stay off and
        // the splash is never counted.
        if (timeTillEffect <= 0.0f)
        {
            return;
        }

        timeTillEffect -= Time.deltaTime;

        if (timeTillEffect > 0.0f)
        {
            return;
        }

        particlesContainer.SetActive(true);

        if (!isCounted)
        {
            isCounted = true;

            if (instanceCount <= 0)
            {
                Audio.PlayLoop(waterSplashWindSound, SPLASH_WIND_SOUND_ID);
            }

            instanceCount++;
        }
    }

    private void RemoveInstanceCount()
    {
        // The flag makes the decrement happen at most once, even when OnDisable and then OnDestroy
        // both call this method.
        if (!isCounted)
        {
            return;
        }

        isCounted = false;

        instanceCount--;

        if (instanceCount <= 0)
        {
            Audio.StopLoop(SPLASH_WIND_SOUND_ID, false);
        }
    }
}
