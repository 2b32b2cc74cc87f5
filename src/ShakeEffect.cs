using UnityEngine;

/// <summary>
/// Component that can add a shaking effect on a gameobject. Also has a secondary effect which can be controlling the
/// game pad's vibration.
/// </summary>
public class ShakeEffect : MonoBehaviour
{
    private const float SHAKE_INTERVAL = 0.02f;

    /// <summary>
    /// Offsets are scaled by the remaining shake time, so the shake fades out as it ends. For
    /// example, 0.2 s left gives at most 0.3 * 0.2 = 0.06 per axis.
    /// </summary>
    private float amplitude = 0.3f;
    private bool isInitialized;
    private Vector3 startPosition;
    private float timeSinceLastShake;
    private float shakeDurationleft;
    private float rumbleDurationLeft;
    private bool mustConstantShake;

    /// <summary>
    /// Commands the GamePad for a certain duration. And stops the vibration (shaking) if that duration should be reached.
    /// </summary>
    /// <param name="power">The amount of seconds which the GamePad should do its vibration.</param>
    /// <param name="additive">If set this will extend any rumble that is currently already going on. If not set the
    /// value will be overruled if the given power is larger.</param>
    public void Rumble(float power, bool additive = false)
    {
        InitializeIfNeeded();

        // Additive calls add to the current time; non-additive calls only raise it.
        if (additive)
        {
            rumbleDurationLeft += power;
        }
        else
        {
            if (power > rumbleDurationLeft)
            {
                rumbleDurationLeft = power;
            }
        }
    }

    /// <summary>
    /// Resets any shaking or vibration effects.
    /// </summary>
    public void Stop()
    {
        InitializeIfNeeded();

        shakeDurationleft = 0;
        rumbleDurationLeft = 0;
        // Constant shake is not cleared here, so Update keeps shaking while mustConstantShake is
        // set.
        transform.localPosition = startPosition;
        
        UpdateGamePadVibration();
    }

    /// <summary>
    /// Shakes the attached transform with a given shake power and duration, with a help of small random offset.
    /// </summary>
    /// <param name="power">The amount of seconds this shake should take.</param>
    /// <param name="additive">If set this will extend any shake that is currently going on. If not set the value will
    /// be overruled if the given power is larger.</param>
    /// <param name="alsoRumble">If set this will also rumble the game pad with the same power.</param>
    public void Shake(float power, bool additive = false, bool alsoRumble = true)
    {
        InitializeIfNeeded();
        
        if (additive)
        {
            shakeDurationleft += power;

            if (alsoRumble)
            {
                rumbleDurationLeft += power;
            }
        }
        else
        {
            if (power > shakeDurationleft)
            {
                shakeDurationleft = power;
            }

            if (alsoRumble)
            {
                if (power > rumbleDurationLeft)
                {
                    rumbleDurationLeft = power;
                }
            }
        }
    }

    /// <summary>
    /// Permanently enable a shaking effect on this component's transform. Does not change any rumble effects on the
    /// GamePad.
    /// </summary>
    /// <param name="power">The strength of the shake.</param>
    public void SetConstantShake(float power)
    {
        InitializeIfNeeded();
        
        mustConstantShake = true;
        // The power is stored as the remaining duration, which Update does not count down while
        // constant shake is set.
        shakeDurationleft = power;
    }

    private void Awake()
    {
        InitializeIfNeeded();
    }

    private void Update()
    {
        if (mustConstantShake || shakeDurationleft > 0)
        {
            timeSinceLastShake += Time.deltaTime;

            // The position jumps only every 0.02 s rather than every frame.
            if (timeSinceLastShake > SHAKE_INTERVAL)
            {
                timeSinceLastShake = 0;
                transform.localPosition = startPosition + GetRandomShakeOffset();
            }

            if (!mustConstantShake && shakeDurationleft > 0)
            {
                shakeDurationleft -= Time.deltaTime;
        
                if (shakeDurationleft <= 0)
                {
                    shakeDurationleft = 0;
                    transform.localPosition = startPosition;
                }
            }
        }

        if (rumbleDurationLeft > 0)
        {
            rumbleDurationLeft -= Time.deltaTime;
            
            UpdateGamePadVibration();
        }
    }

    /// <summary>
    /// Captures the rest position once, before any offset is applied. Every public entry calls this
    /// because a call may come before Awake.
    /// </summary>
    private void InitializeIfNeeded()
    {
        if (isInitialized)
        {
            return;
        }

        isInitialized = true;
        startPosition = transform.localPosition;
        timeSinceLastShake = 0;
    }

    private Vector3 GetRandomShakeOffset()
    {
        Vector3 offset = new Vector3(UnityEngine.Random.Range(-amplitude, amplitude), UnityEngine.Random.Range(-amplitude, amplitude), UnityEngine.Random.Range(-amplitude, amplitude));
        return offset * shakeDurationleft;
    }

    private void UpdateGamePadVibration()
    {
    }
}
