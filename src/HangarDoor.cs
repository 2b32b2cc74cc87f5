using UnityEngine;

/// <summary>
/// Singleton so that the cutscene clip events can reach the door without holding a reference to it.
/// </summary>
public class HangarDoor : SingletonMonoBehaviour<HangarDoor>
{
    [SerializeField] private Animation animationComponent;
    [SerializeField] private AnimationClip openDoorClip;
    
    /// <summary>
    /// Triggers an animation of the hangar door to open.
    /// </summary>
    public void Open()
    {
        animationComponent.Play(openDoorClip);
    }
}
