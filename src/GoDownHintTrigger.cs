/*
 * Shows the go-down hint while the plane flies too high, using a single object created on demand.
 * Activate creates it if none exists; Deactivate destroys it, which also hides any hints. Update
 * shows the hint above an altitude of 45 and hides it below 43, and the gap keeps it from
 * flickering while the altitude hovers near one threshold.
 */
using UnityEngine;

public class GoDownHintTrigger : MonoBehaviour
{
    private const float ALTITUDE_SHOW_MIN = 45f;
    private const float ALTITUDE_HIDE_MAX = 43f;
    
    private static GoDownHintTrigger instance;
    
    private bool isShowingHint;
    
    public static void Activate()
    {
        // Unity compares destroyed objects equal to null, so a call after Deactivate creates a
        // fresh instance.
        if (instance != null)
        {
            return;
        }
        
        instance = new GameObject("GoDownHintTrigger").AddComponent<GoDownHintTrigger>();
    }

    public static void Deactivate()
    {
        if (instance == null)
        {
            return;
        }
        
        Destroy(instance.gameObject);
    }

    private void OnDestroy()
    {
        if (AbstractScreen<HintScreen>.Instance != null)
        {
            AbstractScreen<HintScreen>.Instance.HideHints(true, true);
        }
    }

    private void Update()
    {
        if (PlaneController.Instance == null)
        {
            return;
        }
        
        if (!isShowingHint
            && PlaneController.Instance.Altitude > ALTITUDE_SHOW_MIN)
        {
            AbstractScreen<HintScreen>.Instance.ShowHint("GoDownHint", false, false);
            isShowingHint = true;
        }
        
        if (isShowingHint
            && PlaneController.Instance.Altitude < ALTITUDE_HIDE_MAX)
        {
            AbstractScreen<HintScreen>.Instance.HideHints(false, true);
            isShowingHint = false;
        }
    }
}
