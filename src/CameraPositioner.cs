/*
 * Moves the camera each frame to follow the plane, pulls it toward nearby registered fire targets,
 * and sets a looping fire sound's volume from how close they are. Activate and Deactivate gate
 * LateUpdate. While active, LateUpdate gathers active CameraTarget instances into a private list,
 * updates each entry's distance weight and fade, then places the camera at a weighted average of
 * the plane anchor and the fire points. The plane anchor comes from GetPlaneOffset, which advances
 * two time-based blend factors. MaxPositionX holds the largest camera x reached since the last
 * ResetMaxPositionX.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Positions the game camera depending on plane and fire positions.
/// </summary>
public class CameraPositioner : SingletonMonoBehaviour<CameraPositioner>
{
    [SerializeField] private Vector3 resetOffset = Vector3.zero;
    [SerializeField] private Vector3 takeOffOffset = Vector3.zero;
    [SerializeField] private Vector3 flyOffset = Vector3.zero;
    [SerializeField] private Vector3 finishOffset = Vector3.zero;
    [SerializeField] private float takeOffOffsetDuration = 3f;
    [SerializeField] private float landingOffsetDuration = 1f;
    [SerializeField] private float finishOffsetDuration = 4f;

    [SerializeField] private Vector3 fireOffset = Vector3.zero;
    
    [SerializeField] private float fireFadeDuration = .5f;
    
    [SerializeField] private float fireTargetRangeMin;
    [SerializeField] private float fireTargetRangeMax;
    
    [SerializeField] private AudioSource fireLoop;

    [SerializeField] private Camera gameCamera;

    public float MaxPositionX { get; private set; }

    /// <summary>
    /// Subtracts from MaxPositionX a horizontal span computed from the field of view, the camera's
    /// z distance and the aspect ratio; the absolute value keeps the result at or left of
    /// MaxPositionX whichever side of zero the camera's z lies.
    /// </summary>
    public float MaxLeftEdgePositionX
    {
        get { return MaxPositionX - Mathf.Abs(Mathf.Atan(gameCamera.fieldOfView * Mathf.Deg2Rad * .5f) * gameCamera.transform.position.z * gameCamera.aspect); }
    }

    /// <summary>
    /// Fire points gathered from CameraTarget.Instances; each entry keeps the world position
    /// captured when it was added, not the target's later position.
    /// </summary>
    private readonly List<Target> targets = new List<Target>();

    private bool isInitialized;
    private bool isActive;
    private AudioSource fireLoopSound;
    /// <summary>
    /// In GetPlaneOffset, 0 selects takeOffOffset and 1 selects flyOffset.
    /// </summary>
    private float planeFlyOffsetFactor;
    /// <summary>
    /// Finish blend: it only rises, while the plane is finished outside a cave finish, and only
    /// Activate sets it back to 0.
    /// </summary>
    private float planeFinishOffsetFactor;

    /// <summary>
    /// Clears the gathered targets and sets the fly blend straight to its end value, then runs
    /// LateUpdate at once so the camera snaps to the plane in the same frame.
    /// </summary>
    public void Activate(bool startsFlying)
    {
        InitializeIfNeeded();
        isActive = true;
        targets.Clear();
        planeFlyOffsetFactor = startsFlying ? 1f : 0f;
        planeFinishOffsetFactor = 0f;
        LateUpdate();
    }

    public void Deactivate()
    {
        // The null check covers the call from Awake through ResetPosition, which runs before
        // InitializeIfNeeded has created the sound.
        if (fireLoopSound != null)
        {
            fireLoopSound.volume = 0f;
        }
        
        isActive = false;
    }

    public void ResetPosition()
    {
        Deactivate();
        transform.position = resetOffset;
        ResetMaxPositionX();
    }

    public void ResetMaxPositionX()
    {
        MaxPositionX = transform.position.x;
    }
    
    protected override void Awake()
    {
        base.Awake();
        ResetPosition();
        InitializeIfNeeded();
    }

    private void LateUpdate()
    {
        // Tracks the furthest x even while inactive, so positions set by ResetPosition or
        // elsewhere still count.
        MaxPositionX = Mathf.Max(transform.position.x, MaxPositionX);
        
        if (!isActive)
        {
            return;
        }

        // With no plane there is nothing to follow, so the positioner switches itself off until
        // Activate is called again.
        if (PlaneController.Instance == null)
        {
            Deactivate();
            return;
        }

        // Adds each registered active target not already listed, starting fully faded out.
        for (int i = CameraTarget.Instances.Count - 1; i >= 0; i--)
        {
            CameraTarget target = CameraTarget.Instances[i];
            if (target == null)
            {
                continue;
            }

            if (!target.gameObject.activeInHierarchy)
            {
                continue;
            }
            
            if (!IsTargetInList(target))
            {
                targets.Add(new Target()
                {
                    CameraTarget = target,
                    Fade = 0f,
                    Position = target.transform.position,
                });
            }
        }
        
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            Target target = targets[i];
            float distance = Vector3.Distance(PlaneController.Instance.transform.position, target.Position);            
            // The weight is 1 within fireTargetRangeMin and 0 from fireTargetRangeMax on: the
            // distance is normalised over that band, clamped to 0..1, eased and inverted; with min
            // 10 and max 30, a distance of 20 normalises to 0.5.
            if (distance < fireTargetRangeMax)
            {
                target.Factor = 1f - Mathf.Clamp01((distance - fireTargetRangeMin) / (fireTargetRangeMax - fireTargetRangeMin))
                                     .EaseInSine();
            }
            else
            {
                target.Factor = 0f;
            }
            
            // Destroyed or deactivated targets fade out and are removed at zero, while live ones
            // fade in; the step is deltaTime divided by (1 - fireFadeDuration), so the default 0.5
            // moves Fade by 2 per second, a full fade in half a second.
            if (target.CameraTarget == null || !target.CameraTarget.gameObject.activeInHierarchy)
            {
                target.Fade -= Time.deltaTime / (1f - fireFadeDuration);
                if (target.Fade <= 0f)
                {
                    targets.RemoveAt(i);
                }
            }
            else if (target.Fade < 1f)
            {
                target.Fade += Time.deltaTime / (1f - fireFadeDuration);
            }
        }

        // Without fire targets the camera follows the plane anchor alone and the fire loop is
        // silenced.
        if (targets.Count == 0)
        {
            SetPosition(PlaneController.Instance.transform.position + GetPlaneOffset());
            fireLoopSound.volume = 0f;
            return;
        }
        
        Vector3 fireTargetsCenter = Vector3.zero;
        float fireTargetFactor = 0f;
        float fireVolume = 0f;
        // Accumulates the weighted fire points and the total weight; the fire volume is the
        // largest weight among targets that are still active and burning.
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            fireTargetsCenter += (targets[i].Position + fireOffset) * targets[i].GetTotalFactor();
            fireTargetFactor += targets[i].GetTotalFactor();
            
            if (targets[i].CameraTarget != null
                && targets[i].CameraTarget.gameObject.activeInHierarchy
                && targets[i].CameraTarget.IsBurning)
            {
                fireVolume = Mathf.Max(targets[i].GetTotalFactor(), fireVolume);
            }
        }

        // A weighted average in which the plane anchor always has weight 1, so one fire target at
        // full weight puts the camera halfway between the anchor and that fire point plus
        // fireOffset.
        var position = (fireTargetsCenter + (PlaneController.Instance.transform.position + GetPlaneOffset())) / (fireTargetFactor + 1f);
        SetPosition(position);
        
        // A zero time scale, as when paused, mutes the fire loop.
        if (Time.timeScale == 0)
        {
            fireLoopSound.volume = 0f;
        }
        else
        {
            fireLoopSound.volume = fireVolume;
        }
    }

    private void SetPosition(Vector3 position)
    {
        transform.position = position;
        MaxPositionX = Mathf.Max(position.x, MaxPositionX);
    }

    /// <summary>
    /// Returns the camera offset from the plane's current position and advances both blend factors
    /// by this frame's deltaTime, so each extra call in a frame would speed up the blends;
    /// LateUpdate calls it once.
    /// </summary>
    private Vector3 GetPlaneOffset()
    {
        // The fly blend rises over takeOffOffsetDuration during take-off or a cave finish,
        // otherwise falls over landingOffsetDuration, and is clamped to 0..1.
        if (PlaneController.Instance.CurrentFlyState == PlaneController.FlyState.TakingOff 
            || PlaneController.Instance.CurrentFlyState == PlaneController.FlyState.CaveFinish)
        {
            planeFlyOffsetFactor += Time.deltaTime / takeOffOffsetDuration;
        }
        else
        {
            planeFlyOffsetFactor -= Time.deltaTime / landingOffsetDuration;
        }
        planeFlyOffsetFactor = Mathf.Clamp01(planeFlyOffsetFactor);

        if (PlaneController.Instance.IsFinished
            && PlaneController.Instance.CurrentFlyState != PlaneController.FlyState.CaveFinish)
        {
            planeFinishOffsetFactor = Mathf.Clamp01(planeFinishOffsetFactor + Time.deltaTime / finishOffsetDuration);
        }

        var flyFactor = planeFlyOffsetFactor.EaseInOutSine();
        var basePositionOffset = Vector3.Lerp(takeOffOffset, flyOffset, flyFactor);

        var finishPosition = PlaneController.Instance.PositionOnFinish + finishOffset;
        float cameraFinishHeight;
        // The finish point's height is replaced by the scenery altitude at its x plus
        // finishOffset.y.
        finishPosition.y = LevelScenery.GetAltitudeAtX(finishPosition.x, out cameraFinishHeight) + finishOffset.y;

        // Made relative to the plane's current position, so adding the plane position back gives
        // the absolute eased point between the finish position and the finish camera point.
        var finishPositionOffset = Vector3.Lerp(PlaneController.Instance.PositionOnFinish, finishPosition,
                                       planeFinishOffsetFactor.EaseOutSine()) -
                                   PlaneController.Instance.transform.position;

        var finishOffsetFactor = planeFinishOffsetFactor;

        // Doubling the factor makes the finish offset take full effect after half of
        // finishOffsetDuration, two seconds with the default four.
        return Vector3.Lerp(basePositionOffset, finishPositionOffset, Mathf.Clamp01(finishOffsetFactor * 2f).EaseOutSine());
    }

    /// <summary>
    /// Creates the looping fire AudioSource once, as a child of this object, starting muted.
    /// </summary>
    private void InitializeIfNeeded()
    {
        if (isInitialized)
        {
            return;
        }

        isInitialized = true;

        fireLoopSound = GameObjectHelper.InstantiateAsChild<AudioSource>(gameObject, fireLoop.gameObject, false);
        fireLoopSound.loop = true;
        fireLoopSound.volume = 0f;
    }

    private bool IsTargetInList(CameraTarget target)
    {
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            if (targets[i].CameraTarget == target)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// GetTotalFactor multiplies the distance weight by the eased fade, so a target counts fully
    /// only once it is both faded in and in range.
    /// </summary>
    private class Target
    {
        public CameraTarget CameraTarget;
        public Vector3 Position;
        public float Fade;
        public float Factor;

        public float GetTotalFactor()
        {
            return Factor * Fade.EaseInOutSine();
        }
    }
}
