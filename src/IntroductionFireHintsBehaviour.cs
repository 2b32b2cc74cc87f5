/*
 * Tutorial stage that coaches the player out of the water, toward the fires and through dropping a
 * bomb on one. Initialize starts the HandleOverTime coroutine and lets the stage continue at once,
 * so the hints run alongside later play instead of gating it. The coroutine moves the tutorialStep
 * field through GATHER_BOMBS, GET_OUT_OF_WATER, STABILIZE_TO_FIRES and FLUSH, reporting each step
 * to analytics. At each step it shows a hint and an input highlight, and it slows time until the
 * player responds. A PriteTix event can jump straight to FLUSH.
 */
using System.Collections;
using UnityEngine;

public class IntroductionFireHintsBehaviour : IntroductionBehaviour
{
    /// <summary>
    /// waitDurationAfterBombDrop is the time, in scaled seconds, during which the flush prompt is
    /// held back after a bomb is used; the wait ends early if a different fire comes into range.
    /// </summary>
    [Header("Settings")]
    [SerializeField] private float waitDurationAfterBombDrop;

    /// <summary>
    /// The three offsets form a window around each fire. The plane is in range when its x lies
    /// strictly between fire x plus left and fire x plus right, and its y is below fire y plus top.
    /// </summary>
    [Space]
    [SerializeField] private float fireHintOffsetLeft;
    [SerializeField] private float fireHintOffsetRight;
    [SerializeField] private float fireHintOffsetTop;
    
    /// <summary>
    /// arrowAltitude is given to the dive arrow once at start. arrowHideDuration is the delay
    /// before that arrow is removed, counted from when the plane levels out above the water.
    /// </summary>
    [Space]
    [SerializeField] private float arrowAltitude;
    [SerializeField] private float arrowHideDuration;

    private Coroutine routine;
    /// <summary>
    /// Started and stopped through CoroutineHelper, not through this component's StartCoroutine.
    /// </summary>
    private Coroutine arrowHideRoutine;

    private Fire targetFire;

    private Analytics.TutorialStep tutorialStep;

    /// <summary>
    /// OnDestroy calls Deinitialize again later, so each of its steps must tolerate running twice.
    /// </summary>
    public override void OnPlaneCrash()
    {
        Deinitialize();
    }

    public override void OnPlaneFlyingOverStage()
    {
        base.OnPlaneFlyingOverStage();
        IntroductionDiveHint.Destruct(false);
    }

    protected override void Initialize()
    {
        LevelRunData.Instance.OnPriteTix += OnPriteTix;
        routine = StartCoroutine(HandleOverTime());
        NotifyCanContinue();
    }

    protected override void Deinitialize()
    {
        LevelRunData.Instance.OnPriteTix -= OnPriteTix;
        base.Deinitialize();
        
        if (routine != null)
        {
            StopCoroutine(routine);
        }

        if (arrowHideRoutine != null)
        {
            CoroutineHelper.Stop(arrowHideRoutine);
        }
    }

    /// <summary>
    /// Any flush records the FLUSH step once, even a flush the coroutine did not prompt for. This
    /// also ends the loop's water and stabilize prompts, and later flushes send nothing because the
    /// step is already FLUSH.
    /// </summary>
    private void OnPriteTix(Fire fire, bool isAcrobatic)
    {
        if(tutorialStep != Analytics.TutorialStep.FLUSH)
        {
            tutorialStep = Analytics.TutorialStep.FLUSH;
            Analytics.Service.DispatchTutorialNextStep(Analytics.TutorialStep.FLUSH, 1);
        }
    }

    private IEnumerator HandleOverTime()
    {
        yield return new WaitForSeconds(0.1f);
        tutorialStep = Analytics.TutorialStep.GATHER_BOMBS;
        // Clears any dive arrow and sets its altitude once, before the loop starts.
        IntroductionDiveHint.Destruct(false);
        IntroductionDiveHint.SetAltitude(arrowAltitude, false);

        while (true)
        {
            // True only on the first pass, because GATHER_BOMBS is advanced to GET_OUT_OF_WATER
            // straight away.
            if (tutorialStep == Analytics.TutorialStep.GATHER_BOMBS)
            {
                tutorialStep = Analytics.TutorialStep.GET_OUT_OF_WATER;

                Analytics.Service.DispatchTutorialNextStep(Analytics.TutorialStep.GET_OUT_OF_WATER, 0);
            }

            // Ask player to pull upwards since he's in water
            if (tutorialStep == Analytics.TutorialStep.GET_OUT_OF_WATER && IsInWater() && !IsFacingUp())
            {
                HintScreen.Instance.ShowHint("PullUpHint");

                PlaneInputScreen.Instance.SetPullUpHighlight(true);

                // The hint shows even when the player is already steering up; time slows only if
                // they are not. Normal speed returns once the plane leaves the water, faces up or
                // the player steers up.
                if (IsInWater() && !IsFacingUp() && !IsSteeringUp())
                {
                    yield return TweenTimeScale(true);
                    
                    while (IsInWater() && !IsFacingUp() && !IsSteeringUp())
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    yield return TweenTimeScale(false);
                }
            }

            // The step advances on the same pass, after any slow-motion wait above, so the water
            // prompt is offered at most once.
            if (tutorialStep == Analytics.TutorialStep.GET_OUT_OF_WATER)
            {
                tutorialStep = Analytics.TutorialStep.STABILIZE_TO_FIRES;

                Analytics.Service.DispatchTutorialNextStep(Analytics.TutorialStep.STABILIZE_TO_FIRES, 0);
            }

            // Ask player to straighten up since he's out of the water, yet not aligned to the fires
            if (tutorialStep == Analytics.TutorialStep.STABILIZE_TO_FIRES && IsOutOfWater())
            {
                HintScreen.Instance.ShowHint("StabilizeHint");
                PlaneInputScreen.Instance.SetPullDownHighlight(true);

                // Time stays slow until the plane faces forward, re-enters the water or the player
                // steers down.
                if (IsOutOfWater() && !IsFacingForward() && !IsSteeringDown())
                {
                    yield return TweenTimeScale(true);
                    
                    while (IsOutOfWater() && !IsFacingForward() && !IsSteeringDown())
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    yield return TweenTimeScale(false);
                }
            }

            // The player has corrected the plane flat enough.
            if (tutorialStep == Analytics.TutorialStep.STABILIZE_TO_FIRES && !IsInWater() && IsFacingForward())
            {
                // Leaving STABILIZE_TO_FIRES ends the water and stabilize prompts for good. The
                // dive arrow is removed after arrowHideDuration, and a delay already pending is
                // replaced.
                tutorialStep = Analytics.TutorialStep.FLUSH;

                Analytics.Service.DispatchTutorialNextStep(Analytics.TutorialStep.FLUSH, 1);

                if (arrowHideRoutine != null)
                {
                    CoroutineHelper.Stop(arrowHideRoutine);
                }

                arrowHideRoutine = CoroutineHelper.Delay(arrowHideDuration, () => IntroductionDiveHint.Destruct(false));

                HintScreen.Instance.HideHints(false, true);
                PlaneInputScreen.Instance.HideHighlights();
            }

            // The flush prompt does not depend on the step. It runs on any pass where an unflushed
            // fire is in range, ammo remains and no bomb is already falling.
            if (IsFireInRange(out targetFire) && GetAmmoCount() > 0 && !WaterBomb.IsAnyBombFalling())
            {
                HintScreen.Instance.ShowHint("FlushHint");
                PlaneInputScreen.Instance.SetDropBombHighlight(true);

                int previousAmmoCount = GetAmmoCount();

                yield return TweenTimeScale(true);
                
                // Time stays slow until ammo falls below the previous frame's count, the fire
                // leaves range or a bomb starts falling. Example: with 3 bombs, the loop ends on
                // the first frame the count reads 2.
                while(GetAmmoCount() >= previousAmmoCount && IsFireInRange(out targetFire) && !WaterBomb.IsAnyBombFalling())
                {
                    previousAmmoCount = GetAmmoCount();

                    yield return new WaitForEndOfFrame();
                }

                HintScreen.Instance.HideHints(false, true);
                PlaneInputScreen.Instance.HideHighlights();

                yield return TweenTimeScale(false);

                // Waiting here keeps the prompt from coming back over the same fire.
                float waitedTime = 0.0f;
                while (waitedTime < waitDurationAfterBombDrop)
                {
                    waitedTime += Time.deltaTime;

                    bool isInFireRange = IsFireInRange(out Fire newFire);

                    if (isInFireRange && newFire != targetFire)
                    {
                        break;
                    }

                    yield return new WaitForEndOfFrame();
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Returns the first match in Fire.ActiveInstances order and skips inactive and flushed fires.
    /// There is no lower limit on how far below the fire the plane may be.
    /// </summary>
    private bool IsFireInRange(out Fire fireInRange)
    {
        fireInRange = null;

        if (PlaneController.Instance == null)
        {
            return false;
        }

        Vector2 plane = PlaneController.Instance.transform.position;

        foreach (var fire in Fire.ActiveInstances)
        {
            if (!fire.gameObject.activeInHierarchy)
            {
                continue;
            }

            if(fire.IsFlushed)
            {
                continue;
            }

            Vector2 firePosition = fire.transform.position;

            bool isFireInRange = plane.x > firePosition.x + fireHintOffsetLeft &&
                                 plane.x < firePosition.x + fireHintOffsetRight &&
                                 plane.y < firePosition.y + fireHintOffsetTop;

            if (isFireInRange)
            {
                fireInRange = fire;
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Returns zero when there is no plane, which also keeps the flush prompt from starting.
    /// </summary>
    private int GetAmmoCount()
    {
        if (PlaneController.Instance == null)
        {
            return 0;
        }
        
        return PlaneController.Instance.WaterTank.AmmoCount;
    }
}
