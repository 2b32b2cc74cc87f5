/*
 * Tutorial stage that teaches diving into water and filling the tank. Its coroutine starts when
 * the plane flies over the stage and loops until the tank holds minAmmoCountToContinue bombs; only
 * then does the stage continue. Until then it prompts a dive, a pull-up or the throttle, depending
 * on whether the plane is in the water, and slows time while the player has not responded.
 * Touching water reveals the drop-bomb button.
 */
using System.Collections;
using UnityEngine;

public class IntroductionWaterHintsBehaviour : IntroductionBehaviour
{
    [Header("Settings")]
    [SerializeField] private int minAmmoCountToContinue;
    [SerializeField] private float nearWaterBottomDistance;
    
    [SerializeField] private float underwaterArrowAltitude = -20.0f;

    private Coroutine routine;

    public override void OnPlaneFlyingOverStage()
    {
        // Nothing starts until this is called, so the stage cannot continue before the plane
        // reaches it.
        routine = StartCoroutine(HandleOverTime());
    }

    public override void OnPlaneCrash()
    {
        Deinitialize();
    }

    protected override void Initialize()
    {
        LevelRunData.Instance.OnWaterTouch += OnPlaneTouchesWater;
    }

    protected override void Deinitialize()
    {
        base.Deinitialize();
        
        if (routine != null)
        {
            StopCoroutine(routine);
        }
        
        LevelRunData.Instance.OnWaterTouch -= OnPlaneTouchesWater;
    }

    private void OnPlaneTouchesWater()
    {
        PlaneInputScreen.Instance.SetDropBombButtonVisible(true, false);
    }

    private IEnumerator HandleOverTime()
    {
        // tutorialStep is local here, so each run of the coroutine starts reporting from DIVE.
        Analytics.TutorialStep tutorialStep = Analytics.TutorialStep.DIVE;
        Analytics.Service.DispatchTutorialNextStep(Analytics.TutorialStep.DIVE, 0);

        PlaneInputScreen.Instance.SetSteeringButtonsVisible(true, false);

        IntroductionDiveHint.SetAltitude(underwaterArrowAltitude, false);
        
        while (!IsFilledUp())
        {
            if (!IsInWater())
            {
                HintScreen.Instance.ShowHint("DiveHint");
                PlaneInputScreen.Instance.SetPullDownHighlight(true);

                // Slows time only when the plane neither faces down nor steers down. Normal speed
                // returns once the plane enters water, faces or steers down, or the tank fills.
                if (!IsFacingDown() && !IsSteeringDown())
                {
                    yield return TweenTimeScale(true);
                    
                    while (!IsInWater() && !IsFacingDown() && !IsSteeringDown() && !IsFilledUp())
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    yield return TweenTimeScale(false);
                }
            }
            else
            {
                // DIVE is left, and PULL_UP_IN_WATER reported, only on the first pass with the
                // plane in water.
                if (tutorialStep == Analytics.TutorialStep.DIVE)
                {
                    Analytics.Service.DispatchTutorialNextStep(Analytics.TutorialStep.PULL_UP_IN_WATER, 0);
                    tutorialStep = Analytics.TutorialStep.PULL_UP_IN_WATER;
                }

                // The pull-up prompt needs the plane sinking, not steering up and not facing
                // forward. The wait ends as soon as the plane stops sinking or the player steers
                // up, whatever the facing.
                if (IsGoingDown() && !IsSteeringUp() && !IsFacingForward())
                {
                    HintScreen.Instance.ShowHint("PullUpHint");
                    PlaneInputScreen.Instance.SetPullUpHighlight(true);

                    yield return TweenTimeScale(true);
                    while (IsGoingDown() && !IsSteeringUp())
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    yield return TweenTimeScale(false);
                }
                
                // Reached on the same pass, so GATHER_BOMBS is reported right after
                // PULL_UP_IN_WATER, whether or not the pull-up wait ran.
                if(tutorialStep == Analytics.TutorialStep.PULL_UP_IN_WATER)
                {
                    Analytics.Service.DispatchTutorialNextStep(Analytics.TutorialStep.GATHER_BOMBS, 0);

                    tutorialStep = Analytics.TutorialStep.GATHER_BOMBS;
                }

                // Flat in water
                if (!IsGoingDown() || IsFacingUp())
                {
                    HintScreen.Instance.ShowHint("AccelereToFillHint");
                    PlaneInputScreen.Instance.SetThrottleHighlight(true);
                }

                // Slows time when the player is neither accelerating nor looping while flat or
                // facing up in water. It stays slow until they accelerate or loop, the tank fills,
                // the plane leaves the water, or the plane starts sinking while not facing up.
                if (!PlaneController.Instance.IsAccelerating && !PlaneController.Instance.IsInLooping
                    && (!IsGoingDown() || IsFacingUp()))
                {
                    yield return TweenTimeScale(true);

                    while (!PlaneController.Instance.IsAccelerating && !PlaneController.Instance.IsInLooping
                           && !IsFilledUp() && IsInWater() && (!IsGoingDown() || IsFacingUp()))
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    yield return TweenTimeScale(false);
                }
            }

            yield return new WaitForEndOfFrame();
        }

        HintScreen.Instance.HideHints(false, true);
        PlaneInputScreen.Instance.HideHighlights();

        yield return TweenTimeScale(false);

        NotifyCanContinue();
    }
    
    /// <summary>
    /// Example: with minAmmoCountToContinue at 3, the loop ends on the frame AmmoCount reaches 3.
    /// </summary>
    protected bool IsFilledUp()
    {
        return PlaneController.Instance.WaterTank.AmmoCount >= minAmmoCountToContinue;
    }
}
