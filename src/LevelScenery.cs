/*
 * Builds one shared scenery object from the current theme's group, using the UI or gameplay
 * prefab, and rebuilds it when the theme changes. Initialize must be called to subscribe to theme
 * changes; until then nothing is constructed. Static fields hold the built theme, its UI mode, the
 * live instance and the level whose altitudes drive the scenery layers. GetAltitudeAtX reads only
 * the first layer and returns 0 with angle 0 when there is no instance or no layer.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class LevelScenery : MonoBehaviour
{
    private static Theme constructedTheme;
    private static LevelScenery activeInstance;
    private static bool isConstructedForUI;
    private static AbstractLevel altitudesTarget;

    [Header("References")]

    [SerializeField]
    private List<SceneryLayer> sceneryLayers;
    [SerializeField]
    private List<FollowMask> cameraFollowers;

    [Header("Settings")]

    [SerializeField]
    private bool isForUI;

    /// <summary>
    /// Starts true on each new instance, so the first played LateUpdate snaps the camera followers
    /// to their target once.
    /// </summary>
    private bool constructedThisFrame = true;

    public bool IsForUI
    {
        get { return isForUI; }
    }

    public static void Initialize()
    {
        Theme.OnCurrentChange += OnThemeChanged;
    }

    private static void OnThemeChanged()
    {
        var theme = Theme.CurrentTheme;
        // Rebuild when the theme object, the UI mode or the theme group differs. Otherwise only
        // drop the altitudes target if its level was destroyed or deactivated.
        if (theme != constructedTheme
            || Theme.IsForUI != isConstructedForUI
            || constructedTheme == null
            || constructedTheme.ThemeGroup != theme.ThemeGroup)
        {
            if (activeInstance != null)
            {
                Destroy(activeInstance.gameObject);
            }

            var prefab = Theme.IsForUI ? theme.ThemeGroup.SceneryUIPrefab : theme.ThemeGroup.SceneryPrefab;
            isConstructedForUI = Theme.IsForUI;
            activeInstance = Instantiate(prefab);
            activeInstance.transform.Reset();

            // CameraPositioner must already exist, because its instance is read without a check
            // here and in SetAltitudesTarget.
            activeInstance.cameraFollowers.ForEach(x => x.Target = SingletonMonoBehaviour<CameraPositioner>.Instance.transform);

            constructedTheme = theme;

            // Reapplies the stored target to the new layers before they compute altitudes for the
            // first time.
            SetAltitudesTarget(altitudesTarget);
            activeInstance.sceneryLayers.ForEach(x => x.UpdateAltitudes());
        }
        else if (altitudesTarget == null
            || altitudesTarget.gameObject == null
            || !altitudesTarget.gameObject.activeInHierarchy)
        {
            SetAltitudesTarget(null);
        }
    }

    public static void SetAltitudesTarget(AbstractLevel level)
    {
        // A null, destroyed or inactive level counts as no target, so layers never sample a hidden
        // level.
        if (level == null || level.gameObject == null || !level.gameObject.activeInHierarchy)
        {
            level = null;
        }

        SingletonMonoBehaviour<CameraPositioner>.Instance.ResetMaxPositionX();

        altitudesTarget = level;

        if (activeInstance != null)
        {
            activeInstance.cameraFollowers.ForEach(x => x.SetToTarget());
            activeInstance.sceneryLayers.ForEach(x => x.SetAltitudesTarget(altitudesTarget));
        }
    }

    public static float GetAltitudeAtX(float worldX, out float angle)
    {
        angle = 0.0f;

        if (activeInstance == null || activeInstance.sceneryLayers.Count == 0)
        {
            return 0.0f;
        }

        return activeInstance.sceneryLayers[0].GetAltitudeAtX(worldX, out angle);
    }

    private void LateUpdate()
    {
        // The class runs in edit mode, so the follower snap is limited to play mode.
        if (!Application.isPlaying)
        {
            return;
        }

        if (constructedThisFrame)
        {
            constructedThisFrame = false;
            cameraFollowers.ForEach(x => x.SetToTarget());
        }
    }
}
