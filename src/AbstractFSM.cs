using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// None runs a transition now; Before puts it at the queue front; After at the back.
/// </summary>
public enum QueueMode
{
	None,
	Before,
	After
}

/// <summary>
/// State machine holding one instance per state type and a queue of pending transitions that only
/// run on ContinueQueue.
/// </summary>
public abstract class AbstractFSM : AbstractState
{
    private List<AbstractState> states = new List<AbstractState>();

    private List<Action> queueStateActions = new List<Action>();

    public event Action OnStateChanged;

    [SerializeField]
    private bool showLog;

    public AbstractState CurrentState { get; private set; }

    public bool HasQueue { get { return queueStateActions.Count > 0; } }

    public IEnumerable<Action> Queue { get { return queueStateActions; } }

    public void GotoState<T>(bool showTransition = false, QueueMode queueMode = QueueMode.None, bool isActivatedFromTransition = false, Action OnTransition = null) where T : AbstractState
    {
        Action action = () =>
        {
            if (showTransition)
            {
                // With a transition, the switch happens inside the transition callback through an
                // immediate, non-queued call.
                Transition.Instance.Play(() =>
                {
                    if (OnTransition != null)
                    {
                        OnTransition();
                    }

                    GotoState<T>(isActivatedFromTransition: true);
                });
            }
            else
            {
                // The old state is deactivated before the new one is activated, so screen handlers
                // never overlap.
                if (CurrentState != null)
                {
                    CurrentState.Deactivate();
                }

                T newState = GetOrCreateState<T>();
                CurrentState = newState;

                LogGotoStateIfNeeded<T>();

                // CurrentState is already the new state when its OnActivate runs, so a GotoState
                // called there deactivates it correctly.
                newState.Activate(isActivatedFromTransition);

                if (OnStateChanged != null)
                {
                    OnStateChanged();
                }
            }
        };

        switch (queueMode)
        {
            case QueueMode.Before:
                // Inserting at 0 makes this the next transition ContinueQueue runs, ahead of
                // earlier queued ones.
                queueStateActions.Insert(0, action);
                break;
            case QueueMode.After:
                queueStateActions.Add(action);
                break;
            default:
                action();
                break;
        }
    }

    public void GotoState<T, U>(U data, bool showTransition = false, QueueMode queueMode = QueueMode.None, bool isActivatedFromTransition = false, Action onTransition = null) where T : AbstractStateWithData<U> where U : AbstractStateData
    {
        Action action = () =>
        {
            if (showTransition)
            {
                Transition.Instance.Play(() =>
                {
                    if (onTransition != null)
                    {
                        onTransition();
                    }

                    GotoState<T, U>(data, false, QueueMode.None, true);
                });
            }
            else
            {
                if (CurrentState != null)
                {
                    CurrentState.Deactivate();
                }

                AbstractStateWithData<U> newState = (AbstractStateWithData<U>)GetOrCreateState<T>();

                // Data is set before Activate so OnActivate can read it; the same instance keeps
                // its last data when reused.
                newState.SetData(data);

                CurrentState = newState;

                LogGotoStateIfNeeded<T>();

                newState.Activate(isActivatedFromTransition);

                if (OnStateChanged != null)
                {
                    OnStateChanged();
                }
            }
        };

        switch (queueMode)
        {
            case QueueMode.Before:
                queueStateActions.Insert(0, action);
                break;
            case QueueMode.After:
                queueStateActions.Add(action);
                break;
            default:
                action();
                break;
        }
    }

    public bool ContinueQueue()
    {
        if (queueStateActions.Count == 0)
        {
            return false;
        }
        else
        {
            Action action = queueStateActions[0];
            // Removed before invoking, so a state activated by this action can queue more or
            // continue safely.
            queueStateActions.RemoveAt(0);
            action();

            return true;
        }
    }

    public void ClearQueue()
    {
        queueStateActions.Clear();
    }

    public void AddQueue(IEnumerable<Action> queue)
    {
        queueStateActions.AddRange(queue);
    }

    public T GetOrCreateState<T>() where T : AbstractState
    {
        // Matches the exact type only; a subclass instance is not returned for a base type.
        AbstractState state = states.Find((AbstractState x) => { return x.GetType() == typeof(T); });

        if (state == null)
        {
            // An existing component on the FSM object is reused before adding a new one; each is
            // initialized once.
            state = GetComponent<T>();
            if (state == null)
            {
                state = gameObject.AddComponent<T>();
            }
            state.Initialize(this);

            states.Add(state);
        }

        return state as T;
    }

    private void LogGotoStateIfNeeded<T>() where T : AbstractState
    {
        LogGotoStateIfNeeded(typeof(T));
    }

    private void LogGotoStateIfNeeded(Type t)
    {
        if (showLog)
        {
            Debug.Log("Entering '" + t.Name + "'");
        }
    }

    protected override void OnActivate() { }

    protected override void OnDeactivate() { }

    protected override void OnActiveUpdate() { }
}
