/*
 * Triggered action that shows the named hint, or hides all hints when hintName is null or empty;
 * the instant flag applies either way.
 */
using UnityEngine;

public class ShowHintBehaviour : TriggeredStageBehaviour
{
    [SerializeField] private string hintName;
    [SerializeField] private bool instant;

    protected override void Execute()
    {
        if (string.IsNullOrEmpty(hintName))
        {
            HintScreen.Instance.HideHints(instant, true);
        }
        else
        {
            HintScreen.Instance.ShowHint(hintName, instant, false);
        }
    }
}
