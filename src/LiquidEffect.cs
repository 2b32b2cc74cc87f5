/*
 * Computes an up vector each frame and sends it as _ObjectUp to the materials of both renderers.
 * With forceUp set, it sends forcedUp unchanged. Otherwise it starts from loopingUp, which turns
 * through a full circle over 0.8 s when the plane loops. It then adds sideways and depth tilt from
 * the gap between the transform's up and two wobblers' current values, plus a horizontal offset
 * from the plane's speed and acceleration. Initialize must be called to get plane input and loop
 * events; without it only the wobbler tilt applies.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Shader manipulation that gives the effect of being a glassed in liquid. Used for the water in the player's fuel tank.
/// </summary>
public class LiquidEffect : MonoBehaviour
{
    [SerializeField] private Renderer liquidOuterRenderer;
    [SerializeField] private Renderer liquidInnerRenderer;
    /// <summary>
    /// TargetValue is set from the transform's up each frame and CurrentValue is read back; their
    /// difference becomes the tilt.
    /// </summary>
    [SerializeField] private Wobbler wobblerX;
    [SerializeField] private Wobbler wobblerZ;
    [SerializeField] private bool forceUp;
    [SerializeField] private Vector3 forcedUp = Vector3.up;

    private Vector2 loopingUp = Vector2.up;
    private Coroutine loopingRoutine;
    private PlaneController parentPlaneController;
    /// <summary>
    /// Negative while accelerating and positive while coasting; it is scaled down as the plane
    /// pitches.
    /// </summary>
    private float accelerationOffsetX;

    public void Initialize(PlaneController planeController)
    {
        parentPlaneController = planeController;
        
        parentPlaneController.OnLoop += OnLoopingStart;
    }

    private void OnDestroy()
    {
        // Reading Renderer.material creates per-renderer material copies, which are destroyed
        // here.
        if (liquidOuterRenderer.material != null)
        {
            Destroy(liquidOuterRenderer.material);
        }

        if (liquidInnerRenderer.material != null)
        {
            Destroy(liquidInnerRenderer.material);
        }

        if (parentPlaneController != null)
        {
            parentPlaneController.OnLoop -= OnLoopingStart;
        }
    }

    private void Update()
    {
        Vector3 localUp;

        if (forceUp)
        {
            localUp = forcedUp;
        }
        else
        {
            localUp = loopingUp;
            localUp.Normalize();

            Vector3 localForward = Vector3.forward;
            // Sideways axis of the liquid: for up (0,1,0) and forward (0,0,1) this gives (1,0,0).
            Vector3 localRight = Vector3.Cross(localUp, localForward);

            if (parentPlaneController != null)
            {
                bool isAccelerating = parentPlaneController.IsAccelerating;
                float maxSpeed = parentPlaneController.Settings.GetMaxEngineSpeed(parentPlaneController.PlanePhysics.WaterLevel, parentPlaneController.WaterTank.AmmoCount);
                float minSpeed = parentPlaneController.Settings.GetMinEngineSpeed(parentPlaneController.PlanePhysics.WaterLevel, parentPlaneController.WaterTank.AmmoCount);
                // Speed normalized between the current min and max engine speed; example min 2,
                // max 6, speed 5 gives 0.75.
                float speed = (parentPlaneController.Speed.x - minSpeed) / (maxSpeed - minSpeed);

                if (isAccelerating)
                {
                    // At 0.75 this gives -0.25 while accelerating, and 0.75 otherwise.
                    accelerationOffsetX = -(1f - speed);
                }
                else
                {
                    accelerationOffsetX = speed;
                }

                float angle = parentPlaneController.Angle;

                // Wraps the angle into -π..π so that a slight nose-down is treated as a small
                // negative angle.
                if (angle > Mathf.PI)
                {
                    angle -= Mathf.PI * 2;
                }

                // Factor 1 when level and 0 at ±90°; at π/4 it is 0.5.
                float angleRangeX = 1f - Mathf.Clamp01(Mathf.Abs(angle) / (Mathf.PI * 0.5f));
                accelerationOffsetX *= angleRangeX;
            }

            wobblerX.TargetValue = transform.up.x + accelerationOffsetX * 0.5f;
            wobblerZ.TargetValue = transform.up.z;

            // The z tilt carries a constant -0.3 bias; the y component is unused.
            Vector3 localOffset = new Vector3((transform.up.x - wobblerX.CurrentValue) * 2f, 1f, (transform.up.z - wobblerZ.CurrentValue) * 2f - 0.3f);
            localUp += localRight * localOffset.x + localForward * localOffset.z;
        }

        liquidOuterRenderer.material.SetVector("_ObjectUp", localUp);
        liquidInnerRenderer.material.SetVector("_ObjectUp", localUp);
    }
    
    private void OnLoopingStart()
    {
        // A new loop restarts the rotation from zero.
        if (loopingRoutine != null)
        {
            StopCoroutine(loopingRoutine);
        }

        loopingRoutine = StartCoroutine(PerformLoopingOverTime());
    }

    private IEnumerator PerformLoopingOverTime()
    {
        float duration = 0.8f;
        float time = 0;

        while (time < duration)
        {
            time += Time.deltaTime;
            float progress = time / duration;
            // Goes from 0 to -2π; at progress 0.25 the angle is -π/2 and loopingUp is (-1, 0).
            float angle = -progress * Mathf.PI * 2;
            loopingUp = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
            yield return new WaitForEndOfFrame();
        }

        // Set explicitly because the last step can overshoot the duration.
        loopingUp = Vector2.up;
    }
}
