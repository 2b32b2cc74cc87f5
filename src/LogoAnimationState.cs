/*
 * Reports entry to and exit from an animator state, tagged with the behaviour chosen in the
 * inspector, to whichever callbacks Logo has attached. The stateEntered flag makes an exit fire
 * only after an entry and at most once per entry. OnDisable and OnDestroy also report the exit, so
 * a loop started on entry is stopped even when the animator is torn down mid-state.
 */
using System;
using UnityEngine;

public class LogoAnimationState : StateMachineBehaviour
{
    [SerializeField] private LogoBehaviour behaviour;
    public Action<LogoBehaviour> OnStateEnteredAction;
    public Action<LogoBehaviour> OnStateExitedAction;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (OnStateEnteredAction != null)
        {
            OnStateEnteredAction.Invoke(behaviour);
        }

        stateEntered = true;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        StateExit();
    }

    private void OnDisable()
    {
        StateExit();
    }

    private void OnDestroy()
    {
        StateExit();
    }

    private void StateExit()
    {
        if (stateEntered && OnStateExitedAction != null)
        {
            OnStateExitedAction.Invoke(behaviour);
        }

        stateEntered = false;
    }

    private bool stateEntered;

    public enum LogoBehaviour
    {
        NoseTouch,
        ShakeHead, 
        PetStart, 
        PetPanting, 
        PetBlinkEyes, 
        Sniffing, 
        Panting
    }
}
