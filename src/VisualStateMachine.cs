/*
 * Switches between serialized visual states by id. It asks every state to update its visibility
 * against the new one, then records the new one as current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class VisualStateMachine
{
    #region Fields
    [SerializeField]
    private List<VisualState> visualStates;

    private VisualState currentState;
    #endregion //Fields
    #region Properties

    public string CurrentStateId { get { return currentState == null ? null : currentState.StateId; } }
    #endregion //Properties
    #region Methods

    public void SetNone(bool instant = false)
    {
        SetState(null, instant);
    }

    public void SetState(string stateId, bool instant = false)
    {
        // Asking for the current id again does nothing; when no state is current, even a null id
        // runs the full hide pass.
        if(currentState != null && currentState.StateId == stateId)
        {
            return;
        }

        VisualState newState = visualStates.Find(x => x.StateId == stateId);
        // A null or empty id quietly means no state, which hides everything; an unknown id logs an
        // error and then behaves the same way.
        if(newState == null && !string.IsNullOrEmpty(stateId))
        {
            Debug.LogError("Can't find visual state with id '" + stateId + "'.");
        }

        foreach(VisualState visualState in visualStates)
        {
            visualState.UpdateVisibility(newState, instant);
        }

        currentState = newState;
    }
    #endregion //Methods
}
