/*
 * One named visual state: a set of animated widgets and plain objects shown together.
 * UpdateVisibility is given the newly active state. The active state shows everything it lists,
 * and every other state hides its items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class VisualState
{
    #region Fields
    [SerializeField]
    private string stateId;
    [SerializeField]
    private List<AnimatedWidget> visibleWidgets;
    [SerializeField]
    private List<GameObject> visibleObjects;
    #endregion //Fields
    #region Properties

    public string StateId { get { return stateId; } }
    #endregion //Properties
    #region Methods

    public void UpdateVisibility(VisualState newActiveState, bool instant)
    {
        bool isActive = newActiveState == this;
        if(isActive)
        {
            visibleWidgets.ForEach(x => x.Show(instant));
            visibleObjects.ForEach(x => x.SetActive(true));
            return;
        }

        //Hide only what the new state doesn't show as well.
        foreach(AnimatedWidget widget in visibleWidgets)
        {
            // Items also listed by the new state are left alone, so shared items are not hidden
            // and shown again; with a null new state, everything is hidden.
            if(newActiveState != null && newActiveState.visibleWidgets.Contains(widget))
            {
                continue;
            }

            widget.Hide(instant);
        }

        foreach(GameObject visibleObject in visibleObjects)
        {
            if(newActiveState != null && newActiveState.visibleObjects.Contains(visibleObject))
            {
                continue;
            }

            visibleObject.SetActive(false);
        }
    }
    #endregion //Methods
}
