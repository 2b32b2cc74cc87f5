/*
 * Triggered action that shows or hides one of the plane's input controls on PlaneInputScreen when
 * its trigger fires.
 */
using UnityEngine;

public class SetInputVisibleBehaviour : TriggeredStageBehaviour
{
    [SerializeField] private InputType inputToHighlight;
    [SerializeField] private bool visible;
    [SerializeField] private bool instant;
    
    /// <summary>
    /// inputToHighlight picks the control. visible and instant are passed through unchanged, so the
    /// same component can hide a control as well as show it.
    /// </summary>
    protected override void Execute()
    {
        switch (inputToHighlight)
        {
            case InputType.Acceleration:
                PlaneInputScreen.Instance.SetThrottleButtonVisible(visible, instant);
                break;
            
            case InputType.Steering:
                PlaneInputScreen.Instance.SetSteeringButtonsVisible(visible, instant);
                break;
            
            case InputType.Bombing:
                PlaneInputScreen.Instance.SetDropBombButtonVisible(visible, instant);
                break;
        }
    }

    private enum InputType { Acceleration, Steering, Bombing }
}
