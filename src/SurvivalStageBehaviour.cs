/*
 * Base for behaviours attached to a survival stage. The stage calls Initialize(stage), and
 * subclasses subscribe to run events there. Subclasses signal that the stage may continue through
 * NotifyCanContinue, which sets CanContinue and raises OnCanContinue. Deinitialize runs from
 * OnDestroy.
 */
using System;
using UnityEngine;

public abstract class SurvivalStageBehaviour : MonoBehaviour
{
    public Action OnCanContinue;

    public bool CanContinue
    {
        get
        {
            return canContinue;
        }

        // Setting true goes through NotifyCanContinue so listeners hear of it; setting false only
        // clears the flag and raises nothing. Assigning the current value does nothing.
        set
        {
            if (canContinue == value)
            {
                return;
            }

            if (value)
            {
                NotifyCanContinue();
            }
            else
            {
                canContinue = false;
            }
        }
    }

    protected SurvivalStage stage
    {
        get;
        private set;
    }

    private bool canContinue;

    public void Initialize(SurvivalStage stage)
    {
        // stage is set before the subclass Initialize runs, so its handlers can read it.
        this.stage = stage;
        Initialize();
    }

    public virtual void OnPlaneFlyingOverStage()
    {
        
    }

    public virtual void OnPlaneCrash()
    {

    }
    
    protected abstract void Initialize();
    protected abstract void Deinitialize();

    /// <summary>
    /// Raises OnCanContinue on every call, even when the flag is already true.
    /// </summary>
    protected void NotifyCanContinue()
    {
        canContinue = true;
        
        if (OnCanContinue != null)
        {
            OnCanContinue();
        }
    }

    private void OnDestroy()
    {
        Deinitialize();
    }
}
