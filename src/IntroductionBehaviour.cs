/*
 * Base for tutorial stage behaviours, with a slow-motion helper and predicates about the player's
 * plane. Subclasses yield on the TweenTimeScale coroutine to ease Time.timeScale into or out of
 * slow motion while the input overlay is shown or hidden. Deinitialize snaps the time scale back
 * to 1, so a stage that ends during slow motion does not leave the game slowed. Each predicate
 * reads PlaneController.Instance on every call.
 */
using System.Collections;
using UnityEngine;

public abstract class IntroductionBehaviour : SurvivalStageBehaviour
{
    private const float SLOW_MOTION_TIME_SCALE = 0.1f;
    private const float SLOW_MOTION_TWEEN_DURATION = 0.4f;
    private const float SLOW_MOTION_RESET_TWEEN_DURATION = 0.05f;

    [SerializeField] private float steerUpAngleMin;
    [SerializeField] private float steerForwardAngleMin;
    [SerializeField] private float steerForwardAngleMax;
    [SerializeField] private float steerDownAngleMin = 4.5f;
    [SerializeField] private float steerDownAngleMax = 5.4f;
    [SerializeField] private float steerUpAngleMax = 2.0f;
    [SerializeField] private float speedStableMax = 1.0f;

    /// <summary>
    /// Runs for a fixed real-time span: 0.4 s down to a scale of 0.1, or 0.05 s back up to 1. It
    /// starts from the current scale, so a call made during another tween eases from wherever the
    /// scale is.
    /// </summary>
    protected IEnumerator TweenTimeScale(bool slowMotion)
    {
        float startTimeScale = Time.timeScale;
        float targetTimeScale = slowMotion ?  SLOW_MOTION_TIME_SCALE : 1.0f;
        float tweenDuration = slowMotion ? SLOW_MOTION_TWEEN_DURATION : SLOW_MOTION_RESET_TWEEN_DURATION;
        
        PlaneInputScreen.Instance.SetOverlayVisible(slowMotion, false);

        float time = 0.0f;
        while (time < tweenDuration)
        {
            // Unscaled time is used because scaled time shrinks as the tween slows the game.
            time += Time.unscaledDeltaTime;
            // Example: easing into slow motion from 1.0, after 0.2 s of real time the scale is
            // Lerp(1, 0.1, 0.5) = 0.55.
            Time.timeScale = Mathf.Lerp(startTimeScale, targetTimeScale, time / tweenDuration);
            yield return new WaitForEndOfFrame();
        }

        Time.timeScale = targetTimeScale;
    }

    protected override void Deinitialize()
    {
        Time.timeScale = 1.0f;
        if (PlaneInputScreen.Instance != null)
        {
            PlaneInputScreen.Instance.SetOverlayVisible(false, false);
        }
    }

    protected bool IsFacingDown()
    {
        return IsFacingWithinAngles(steerDownAngleMin, steerDownAngleMax);
    }

    protected bool IsFacingUp()
    {
        return IsFacingWithinAngles(steerUpAngleMin, steerUpAngleMax);
    }

    protected bool IsFacingForward()
    {
        return IsFacingWithinAngles(steerForwardAngleMin, steerForwardAngleMax);
    }

    protected bool IsSteeringDown()
    {
        if (PlaneController.Instance == null)
        {
            return false;
        }
        
        // A loop counts as steering both ways, so IsSteeringDown and IsSteeringUp are both true
        // during one.
        return PlaneController.Instance.IsSteeringDown || PlaneController.Instance.IsInLooping;
    }

    protected bool IsSteeringUp()
    {
        if (PlaneController.Instance == null)
        {
            return false;
        }
        
        return PlaneController.Instance.IsSteeringUp || PlaneController.Instance.IsInLooping;
    }

    protected bool IsGoingDown()
    {
        if (PlaneController.Instance == null)
        {
            return false;
        }
        
        // Vertical speed within plus or minus speedStableMax counts as neither going down nor up.
        // With the default 1.0, a y speed of -0.5 is stable.
        return PlaneController.Instance.Speed.y < -speedStableMax;
    }

    protected bool IsGoingUp()
    {
        if (PlaneController.Instance == null)
        {
            return false;
        }
        
        return PlaneController.Instance.Speed.y > speedStableMax;
    }

    protected bool IsInWater()
    {
        if (PlaneController.Instance == null)
        {
            return false;
        }
        
        // WaterLevel is compared exactly, so IsInWater holds only at 1 and IsOutOfWater only at 0;
        // any other value makes both false.
        return PlaneController.Instance.PlanePhysics.WaterLevel == 1.0f;
    }

    protected bool IsOutOfWater()
    {
        if (PlaneController.Instance == null)
        {
            return false;
        }
        
        return PlaneController.Instance.PlanePhysics.WaterLevel == 0.0f;
    }

    /// <summary>
    /// Both ends of the range are excluded. When min exceeds max the range wraps and accepts angles
    /// above min or below max. For example, with min 5 and max 1, angles of 6 and 0.5 pass and 3
    /// fails.
    /// </summary>
    private bool IsFacingWithinAngles(float minAngle, float maxAngle)
    {
        if (PlaneController.Instance == null)
        {
            // With no plane the facing checks pass, while every other predicate here returns
            // false.
            return true;
        }
        
        if (minAngle > maxAngle)
        {
            return PlaneController.Instance.Angle > minAngle || PlaneController.Instance.Angle < maxAngle;
        }

        return PlaneController.Instance.Angle > minAngle && PlaneController.Instance.Angle < maxAngle;
    }
}
