/*
 * Wraps an edit button with two visuals, one for the highlighted state and one for the normal
 * state, and raises OnClick when the underlying AnimatedButton is pressed. SetHighlighted turns on
 * one visual and turns off the other.
 */
using System;
using UnityEngine;

public class ProfileWidgetEditButton : MonoBehaviour
{
    public Action OnClick;

    [Header("References")]
    [SerializeField]
    AnimatedButton button;

    [Space, SerializeField]
    GameObject inactiveVisual;

    [SerializeField]
    GameObject activeVisual;

    public void SetHighlighted(bool active)
    {
        inactiveVisual.SetActive(!active);
        activeVisual.SetActive(active);
    }

    // =============================================================================
    // Monobehaviour
    // =============================================================================

    void Awake()
    {
        // Hooked once in Awake and never removed, so it lasts for the lifetime of the object.
        button.OnClick += OnButtonClicked;
    }

    // =============================================================================
    // Private methods
    // =============================================================================

    void OnButtonClicked()
    {
        if (OnClick != null)
            OnClick();
    }
}
