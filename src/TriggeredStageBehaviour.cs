/*
 * Base for stage actions whose Execute runs at a moment chosen in the Inspector: at stage start,
 * when the plane flies over the stage, on a water touch, on take-off or on a PriteTix event. The
 * stage may continue as soon as the behaviour is initialized, whatever the trigger.
 */
using UnityEngine;

public abstract class TriggeredStageBehaviour : SurvivalStageBehaviour
{
    [SerializeField] private Event initiation;

    /// <summary>
    /// Runs Execute on every call while the trigger is OnPlaneEntersStage.
    /// </summary>
    public override void OnPlaneFlyingOverStage()
    {
        if (initiation == Event.OnPlaneEntersStage)
        {
            Execute();
        }
    }

    protected override void Initialize()
    {
        switch (initiation)
        {
            case Event.OnStageStart:    
                Execute();
                break;
            
            case Event.OnPlaneTouchesWater:
                // Each handler below unsubscribes itself before calling Execute, so an event
                // trigger runs Execute once per subscription.
                LevelRunData.Instance.OnWaterTouch += OnPlaneTouchesWater;

                break;
            
            case Event.OnPlaneTakeOff:
                LevelRunData.Instance.OnTakeOff += OnPlaneTakeOff;
                break;

            case Event.OnPriteTix:
                LevelRunData.Instance.OnPriteTix += OnPriteTix;
                break;
        }
        
        NotifyCanContinue();
    }
    
    protected abstract void Execute();

    /// <summary>
    /// Unsubscribes to cover event triggers that never fired. OnStageStart and OnPlaneEntersStage
    /// subscribe to nothing, so there is nothing to undo for them.
    /// </summary>
    protected override void Deinitialize()
    {
        switch (initiation)
        {
            case Event.OnPlaneTouchesWater:
                LevelRunData.Instance.OnWaterTouch -= OnPlaneTouchesWater;
                break;
            
            case Event.OnPlaneTakeOff:
                LevelRunData.Instance.OnTakeOff -= OnPlaneTakeOff;
                break;
            
            case Event.OnPriteTix:
                LevelRunData.Instance.OnPriteTix -= OnPriteTix;
                break;
        }
    }

    private void OnPlaneTouchesWater()
    {
        LevelRunData.Instance.OnWaterTouch -= OnPlaneTouchesWater;
        Execute();
    }

    private void OnPlaneTakeOff()
    {
        LevelRunData.Instance.OnTakeOff -= OnPlaneTakeOff;
        Execute();
    }

    private void OnPriteTix(Fire fire, bool isAcrobatic)
    {
        LevelRunData.Instance.OnPriteTix -= OnPriteTix;
        Execute();
    }

    private enum Event { OnStageStart, OnPlaneEntersStage, OnPlaneTouchesWater, OnPlaneTakeOff, OnPriteTix }
}
