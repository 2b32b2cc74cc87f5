/*
 * Describes one visual theme with its colors, sprites and fire prefabs, and keeps a static record
 * of the theme in use. Theme.SetTheme switches the current theme, pushes it into every
 * DynamicMaterial of its group and into global shader colors, then raises OnCurrentChange. Until a
 * theme is set, CurrentTheme falls back to the default theme of the Forest group loaded from
 * Resources.
 */
using UnityEngine;
using System;

[CreateAssetMenu(menuName = "PriteTix/Theme", order = 300)]
public class Theme : ScriptableObject
{
    /// <summary>
    /// Raised on every SetTheme call, including calls that keep the same theme.
    /// </summary>
    public static event Action OnCurrentChange;

    private static Theme currentTheme;

    public static Theme CurrentTheme
    {
        get
        {
            if (currentTheme == null)
            {
                return GetDefault();
            }

            return currentTheme;
        }
    }

    private static Theme defaultTheme;

    [SerializeField] ThemeGroup themeGroup;
    [SerializeField] LocalizedText title;
    [SerializeField] bool isDefault;
    [SerializeField] Sprite survivalMapIconInactive;
    [SerializeField] Sprite survivalMapIconActive;
    [SerializeField] Fire defaultFirePrefab;
    [SerializeField] Fire noSmokeFirePrefab;
    [SerializeField] Color mainColor;
    [SerializeField] Color uiColor;
    [SerializeField] Color caveEntranceColor;
    [SerializeField] Color waterBombTopColor;
    [SerializeField] Color waterBombEdgeColor;
    [SerializeField] Color waterBombFillColor;
    [SerializeField] Color planeWaterColor;
    [SerializeField] Color bombButtonTopColor;
    [SerializeField] Color bombButtonEdgeColor;
    [SerializeField] Color bombButtonFillColor;
    [SerializeField] Color fireSmokeColor;
    [SerializeField] Color fireSmokeShadowColor;
    [SerializeField] Sprite levelThumbBackground;

    public bool IsDefault => isDefault;
    public LocalizedText Title => title;

    public Color MainColor => mainColor;
    public Color UIColor => uiColor;
    public Color CaveEntranceColor => caveEntranceColor;
    public Sprite SurvivalMapIconInactive => survivalMapIconInactive;
    public Sprite SurvivalMapIconActive => survivalMapIconActive;
    public Sprite LevelThumbBackground => levelThumbBackground;
    public Color WaterBombTopColor => waterBombTopColor;
    public Color WaterBombEdgeColor => waterBombEdgeColor;
    public Color WaterBombFillColor => waterBombFillColor;
    public Color PlaneWaterColor => planeWaterColor;
    public Color BombButtonTopColor => bombButtonTopColor;
    public Color BombButtonEdgeColor => bombButtonEdgeColor;
    public Color BombButtonFillColor => bombButtonFillColor;
    public Color FireSmokeColor => fireSmokeColor;
    public Color FireSmokeShadowColor => fireSmokeShadowColor;

    /// <summary>
    /// Set by SetTheme on every call, whether or not the theme changed.
    /// </summary>
    public static bool IsForUI { get; private set; }

    public ThemeGroup ThemeGroup => themeGroup;
    /// <summary>
    /// Returns -1 when this theme is not in its group's list.
    /// </summary>
    public int ThemeIndexInGroup => themeGroup.Themes.IndexOf(this);

    public bool IsDiscoveredInSurvival
    {
        get
        {
            return Persistence.GetSurvivalThemeVisited(this);
        }

        set
        {
            Persistence.SetSurvivalThemeVisited(this, value);
        }
    }

    public static void SetTheme(Theme theme, bool isForUI = false, bool resetCameraPosition = false)
    {
        // Materials and global shader colors are rewritten only on an actual change; the flag, the
        // camera reset and the event below run regardless.
        if (currentTheme != theme)
        {
            currentTheme = theme;
            currentTheme.ActivateMaterials();
            // Must follow the assignment above, because UpdateGlobalShaderValues reads
            // CurrentTheme rather than this.
            currentTheme.UpdateGlobalShaderValues();
        }

        IsForUI = isForUI;

        if (resetCameraPosition)
        {
            CameraPositioner.Instance.ResetPosition();
        }

        if (OnCurrentChange != null)
        {
            OnCurrentChange();
        }
    }

    public static Theme GetDefault()
    {
        // Cached in play mode; in the editor the group is reloaded on every call so that asset
        // edits are seen. The result is the first theme in the group flagged isDefault, or null if
        // none is.
        if (defaultTheme == null || !Application.isPlaying)
        {
            var forestTheme = Resources.Load<ThemeGroup>("Creation/Themes/Forest/Forest");
            defaultTheme = forestTheme.Themes.Find(x => x.IsDefault);
        }

        return defaultTheme;
    }

    public void ActivateMaterials()
    {
        foreach (var material in themeGroup.DynamicMaterials)
        {
            if (material == null)
            {
                continue;
            }

            // No duration is passed, so each material switches immediately.
            material.SetTheme(this);
        }
    }

    public Fire GetFirePrefab(FireSpawner.FireType type)
    {
        switch (type)
        {
            // Any FireType other than NoSmoke gets the default prefab.
            default:
            case FireSpawner.FireType.Default: return defaultFirePrefab;
            case FireSpawner.FireType.NoSmoke: return noSmokeFirePrefab;
        }
    }

    void UpdateGlobalShaderValues()
    {
        Shader.SetGlobalColor("_FireSmokeColor", CurrentTheme.FireSmokeColor);
        Shader.SetGlobalColor("_FireSmokeShadowColor", CurrentTheme.FireSmokeShadowColor);
        Shader.SetGlobalColor("_PlaneWaterColor", CurrentTheme.PlaneWaterColor);
    }
}
