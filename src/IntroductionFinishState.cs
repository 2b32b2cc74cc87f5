/*
 * Completes the introduction quest, takes the plane out of its controller and hands it to two
 * helper transforms that tweens and LateUpdate move together. planeTarget follows a local path
 * under the camera positioner, while planeParent first chases the plane's extrapolated position
 * and is parented under planeTarget after half a second. LateUpdate also drifts and lifts the
 * camera and hides every fire. EndIfNeeded switches to EnterState once 4.5 seconds have passed and
 * no tracked tween is still playing. OnDeactivate kills planeTarget's tweens and destroys both
 * helper objects.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Outro after the first pritetix: the plane is detached from its controller and tweened along a
/// path while the camera drifts and lifts, then the state moves to EnterState.
/// </summary>
public class IntroductionFinishState : AbstractState
{
    [Header("Resources")]
    [SerializeField,
     AssetDropdown("Audio/SFX/Gameplay/Tutorial", typeof(AudioSource), true)]
    private AudioSource flybySound;
    [Header("Settings")]
    [SerializeField]
    private Vector3[] planeTargets;

    private Plane plane;
    private Transform planeParent;
    private Transform planeTarget;
    private Vector3 estimatedPlaneFlyPosition;
    private Vector3 planeStartSpeed;
    /// <summary>
    /// Holds every tween started for the outro, including those appended from OnComplete callbacks;
    /// EndIfNeeded waits until none of them is playing.
    /// </summary>
    private readonly System.Collections.Generic.List<Tween> tweens = new System.Collections.Generic.List<Tween>();

    /// <summary>
    /// Earliest time in the state at which EndIfNeeded may leave; the path tween alone takes 3.5 s.
    /// </summary>
    private const float CAMERA_LIFT_DURATION = 4.5f;

    protected override void OnActivate()
    {
        Persistence.CompleteQuest(Quest.CompleteIntroduction);

        PlaneController planeController = SingletonMonoBehaviour<PlaneController>.Instance;
        // Position and speed are captured before the controller is destroyed so that LateUpdate
        // can extrapolate where the plane would be if it kept flying straight.
        estimatedPlaneFlyPosition = planeController.transform.position;
        planeStartSpeed = planeController.Speed;

        planeController.StopEngineSound();

        plane = planeController.Plane;
        plane.SetTrailLength(.7f);
        plane.SetPropellerSpeed(SingletonMonoBehaviour<PlaneController>.Instance.Settings.PropellerSpeedMax, float.MaxValue);
        plane.SetEngineTrailEnabled(true);
        plane.SetPilotVisible(true);

        BubbleEmitter[] bubbleEmitters = plane.GetComponentsInChildren<BubbleEmitter>();

        foreach (BubbleEmitter bubbleEmitter in bubbleEmitters)
            Destroy(bubbleEmitter);

        planeTarget = new GameObject("Introduction Finish Plane Target").transform;
        // Because this transform is parented to the camera positioner, the local path in
        // planeTargets is relative to the camera, which LateUpdate keeps moving.
        planeTarget.SetParent(SingletonMonoBehaviour<CameraPositioner>.Instance.transform);
        planeTarget.position = plane.transform.position;
        planeTarget.rotation = plane.transform.rotation;

        planeParent = new GameObject("Introduction Finish Plane Parent").transform;
        planeParent.position = plane.transform.position;
        planeParent.rotation = plane.transform.rotation;

        // Reparenting first means destroying the controller's GameObject below cannot take the
        // plane with it.
        plane.transform.SetParent(planeParent);

        // Disconnect plane instance from controller.
        Destroy(planeController.gameObject);

        StartTweens();

        Audio.PlaySound(flybySound);

        // Analytics.
        Analytics.Service.DispatchTutorialRunEnded(Analytics.RunResult.FINISH, RunPerformanceRecorder.Instance,
            LevelRunData.Instance.RunDuration, LevelRunData.Instance.TotalPriteTixCount);
    }
    protected override void OnDeactivate()
    {
        // The tweens are killed before the objects they drive are destroyed.
        DOTween.Kill(planeTarget);

        Destroy(planeTarget.gameObject);
        Destroy(planeParent.gameObject);
    }
    protected override void OnActiveUpdate()
    {

    }
    private void LateUpdate()
    {
        if (!isActiveState)
            return;

        // For example, with planeStartSpeed (10, 0, 0) and a 0.02 s frame, the estimate moves 0.2
        // units along x.
        estimatedPlaneFlyPosition += Time.deltaTime * planeStartSpeed;

        if (planeParent.parent != planeTarget)
        {
            // The blend spans the first 0.5 s: at 0.25 s the raw fraction is 0.5 before easing.
            // From 0.5 s on it is clamped to exactly 1, planeParent is placed on planeTarget and
            // parented to it, and this branch no longer runs.
            float parentTimePosition = Mathf.Min(timeInState / .5f, 1);
            float easedTimePosition = EasingHelper.EaseInOutSine(parentTimePosition);

            planeParent.position = Vector3.Lerp(estimatedPlaneFlyPosition, planeTarget.position, easedTimePosition);

            if (parentTimePosition == 1)
                planeParent.SetParent(planeTarget);
        }

        // The camera follows the plane's start velocity at full strength at time 0, fading
        // linearly to zero at 4 s, for example half strength at 2 s.
        SingletonMonoBehaviour<CameraPositioner>.Instance.transform.position += (Time.deltaTime * planeStartSpeed * (1 - Mathf.Min(1, timeInState / 4f)));
        // The lift is scaled by 9 units per second. Its PingPong input rises from 0 to 1 by 2.25 s
        // and falls back to 0 at 4.5 s, the same as CAMERA_LIFT_DURATION.
        SingletonMonoBehaviour<CameraPositioner>.Instance.transform.position += (Time.deltaTime * Vector3.up * 9 * EasingHelper.EaseInOutSine(Mathf.PingPong(timeInState / 2.25f, 1)));

        // Fires are deactivated on every frame rather than once, so any that become active during
        // the outro are hidden again.
        foreach (Fire fire in Fire.Instances)
            fire.gameObject.SetActive(false);

        EndIfNeeded();
    }
    private void EndIfNeeded()
    {
        if (timeInState < CAMERA_LIFT_DURATION)
            return;

        // Any playing tween postpones the exit to a later frame; tweens appended in OnComplete
        // callbacks count too, because they join the same list.
        foreach (Tween tween in tweens)
        {
            if (tween.IsPlaying())
                return;
        }

        fsm.GotoState<EnterState>();
    }
    private void StartTweens()
    {
        tweens.Clear();

        // Fly to character.
        tweens.Add(planeTarget.DOLocalPath(planeTargets, 3.5f, PathType.CatmullRom, PathMode.Full3D)
            .SetEase(Ease.Linear));

        // Planeparent.
        tweens.Add(planeParent.DORotate(new Vector3(0, 90, 0), 2)
            .SetEase(Ease.InSine).OnComplete(delegate
            {
                // This second turn is added from the callback so that EndIfNeeded sees it; the two
                // parent turns take 4 s in total.
                tweens.Add(planeParent.DORotate(new Vector3(0, 180, 0), 2)
                    .SetEase(Ease.OutSine));
            }));
        tweens.Add(plane.transform.DOLocalRotate(new Vector3(0, 0, 5), .3f)
            .SetEase(Ease.InOutSine).OnComplete(delegate
            {
                // The plane's local rotation sequence runs 0.3 s, then 1.8 s, then 1.5 s, for 3.6
                // s overall.
                tweens.Add(plane.transform.DOLocalRotate(new Vector3(-40, 0, 10), 1.8f)
                    .OnComplete(delegate
                    {
                        tweens.Add(plane.transform.DOLocalRotate(new Vector3(-10, 0, 0), 1.5f));
                    }));
            }));

        tweens.ForEach(delegate (Tween x)
        {
            // Late update timing places these tweens in the same phase as the manual movement in
            // LateUpdate.
            x.SetUpdate(UpdateType.Late);
        });
    }
}
