/*
 * Forces a rebuild of the vertical and horizontal layout groups on its own GameObject. This
 * happens one frame after each enable, and every frame when updateAllFrames is set; UpdateLayouts
 * can also be called directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutUpdater : MonoBehaviour
{
    #region Fields
    [SerializeField]
    private bool updateAllFrames;

    private VerticalLayoutGroup verticalLayoutGroup;
    private HorizontalLayoutGroup horizontalLayoutGroup;

    private Coroutine delayRoutine;
    #endregion //Fields
    #region Methods

    public void UpdateLayouts()
    {
        if(verticalLayoutGroup != null)
        {
            UIHelper.ForceUpdateLayout(verticalLayoutGroup);
        }
        if(horizontalLayoutGroup != null)
        {
            UIHelper.ForceUpdateLayout(horizontalLayoutGroup);
        }
    }

    private void Awake()
    {
        // Either group may be missing; UpdateLayouts skips a null one.
        verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
        horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
    }

    private void Update()
    {
        if(!updateAllFrames)
        {
            return;
        }

        UpdateLayouts();
    }

    private void OnEnable()
    {
        // Deferred by one frame; OnDisable stops it if the object is disabled before then, and
        // clears the handle.
        delayRoutine = CoroutineHelper.DelayFrame(() =>
        {
            UpdateLayouts();
        });
    }

    private void OnDisable()
    {
        if(delayRoutine != null)
        {
            CoroutineHelper.Stop(delayRoutine);
            delayRoutine = null;
        }
    }
    #endregion //Methods
}
