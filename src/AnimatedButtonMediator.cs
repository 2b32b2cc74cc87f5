using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Passes the pointer events of its game object on as plain events, so AnimatedButton and
/// HoldButton on the same object share one set of pointer handlers.
/// </summary>
public class AnimatedButtonMediator : MonoBehaviour, IPointerDownHandler, IPointerExitHandler, IPointerUpHandler
{
    #region Events
    public event Action OnDown;
    public event Action OnExit;
    public event Action OnUp;
    #endregion

    #region Pointer handlers
    public void OnPointerDown(PointerEventData eventData)
    {
        OnDown?.Invoke();
    }

    /// <summary>
    /// On touch screens the exit also follows every release, after the up.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        OnExit?.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnUp?.Invoke();
    }
    #endregion
}
