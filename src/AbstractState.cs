/*
 * Base for machine states: the owning AbstractFSM calls Initialize once, then Activate and
 * Deactivate around each stay, and Update counts time and calls OnActiveUpdate only while the
 * state is active.
 */
using UnityEngine;

public abstract class AbstractState : MonoBehaviour
{
    protected AbstractFSM fsm { get; private set; }

    protected float timeInState { get; private set; }

    protected bool isActiveState { get; private set; }

    protected bool isActivatedWithTransition { get; private set; }

    public void Initialize(AbstractFSM fsm)
    {
        this.fsm = fsm;
    }

    public void Activate(bool isActivatedWithTransition)
    {
        this.isActivatedWithTransition = isActivatedWithTransition;

        // Reset on every activation, so timeInState measures the current stay rather than the
        // total.
        timeInState = 0f;
        isActiveState = true;

        OnActivate();
    }

    public void Deactivate()
    {
        isActiveState = false;

        OnDeactivate();
    }

    public AbstractFSM GetFSM()
    {
        return fsm;
    }

    protected virtual void Update()
    {
        if (isActiveState)
        {
            timeInState += Time.deltaTime;

            OnActiveUpdate();
        }
    }

    protected abstract void OnActivate();

    protected abstract void OnDeactivate();

    protected abstract void OnActiveUpdate();
}

public abstract class AbstractStateData { }

public abstract class AbstractStateWithData<T> : AbstractState where T : AbstractStateData
{
    protected T stateData { get; private set; }

    /// <summary>
    /// The machine calls this before Activate, so the data is in place when OnActivate runs.
    /// </summary>
    public void SetData(T data)
    {
        stateData = data;
    }
}
