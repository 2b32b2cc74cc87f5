/*
 * Holds the state machine for a set time after a crash, then continues its queue. The wait is
 * picked from the data's WaitDuration, with each value mapped to a serialized duration.
 */
using UnityEngine;

public class CrashingState : AbstractStateWithData<CrashingState.StateData> {
    #pragma warning disable 0693
    public class StateData : AbstractStateData {
        public WaitDuration WaitDuration { get; private set; } 

        public StateData(WaitDuration waitDuration) : base() {
            this.WaitDuration = waitDuration;
        }
    }
    #pragma warning restore 0693
    
    public enum WaitDuration { Revive, Normal, OutOfFuel }
    
    [SerializeField]
    private float reviveDuration    = 2.0f;
    [SerializeField]
    private float normalDuration    = 2.0f;
    [SerializeField]
    private float outOfFuelDuration = 5.0f;
    
    /// <summary>
    /// Seconds to wait, picked at activation and compared with timeInState on each update.
    /// </summary>
    private float waitDuration;
    
    protected override void OnActivate() {
        Audio.StopMusic();
        
        waitDuration = GetWaitDuration();
    }
    
    protected override void OnDeactivate() {}
    
    protected override void OnActiveUpdate() {
        // Strictly greater: with normalDuration 2.0 the queue continues on the first update past 2
        // seconds in this state.
        if(timeInState > waitDuration) {
            fsm.ContinueQueue();
        }
    }

    private float GetWaitDuration() {
        switch(stateData.WaitDuration) {
            case WaitDuration.Revive:       return reviveDuration;
            case WaitDuration.Normal:       return normalDuration;
            case WaitDuration.OutOfFuel:    return outOfFuelDuration;
            // Fallback for an enum value without its own case.
            default:                        return 2.0f;
        }
    }
}
