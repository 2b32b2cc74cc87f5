/*
 * Subclasses hook their events in Initialize, which runs from Start, and call Trigger to log
 * logName.
 */
using UnityEngine;

public abstract class SurvivalLogTrigger : MonoBehaviour
{
    [SerializeField]
    private string logName;

    private void Start()
    {
        Initialize();
    }

    protected abstract void Initialize();

    protected void Trigger()
    {
        LevelRunData.Instance.AddLog(logName);
    }
}
