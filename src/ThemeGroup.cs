/*
 * Groups related themes with the shared DynamicMaterials, scenery prefabs and music that they
 * switch between. The Material properties forward to each DynamicMaterial's lazily built Material.
 * LoadAll gathers every group under the Resources themes folder in ascending order.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[CreateAssetMenu(menuName = "PriteTix/Theme Group", order = 300)]
public class ThemeGroup : ScriptableObject
{
    /// <summary>
    /// Cache filled by LoadAll and reused in play mode only.
    /// </summary>
    private static List<ThemeGroup> loadedResources;

    [SerializeField] LocalizedText title;
    [SerializeField] bool isCave;
    [SerializeField] int order;
    [SerializeField] DynamicMaterial surfaceMaterial;
    [SerializeField] DynamicMaterial waterVertMaterial;
    [SerializeField] DynamicMaterial waterWavesMaterial;
    [SerializeField] DynamicMaterial waterFlatMaterial;
    [SerializeField] LevelScenery sceneryPrefab;
    [SerializeField] LevelScenery sceneryUIPrefab;
    [SerializeField] string sceneryMusic;
    [SerializeField] List<Theme> themes;
    [SerializeField] List<DynamicMaterial> dynamicMaterials;


    public LocalizedText Title => title;
    public bool IsCave => isCave;
    public int Order => order;
    /// <summary>
    /// Each of these returns null when the DynamicMaterial is unassigned, and can also be null when
    /// that asset's Material getter finds no current variant.
    /// </summary>
    public Material SurfaceMaterial => surfaceMaterial == null ? null : surfaceMaterial.Material;
    public Material WaterWavesMaterial => waterWavesMaterial == null ? null : waterWavesMaterial.Material;
    public Material WaterVertMaterial => waterVertMaterial == null ? null : waterVertMaterial.Material;
    public Material WaterFlatMaterial => waterFlatMaterial == null ? null : waterFlatMaterial.Material;
    public LevelScenery SceneryPrefab => sceneryPrefab;
    /// <summary>
    /// Falls back to the regular scenery prefab when no UI prefab is assigned.
    /// </summary>
    public LevelScenery SceneryUIPrefab => sceneryUIPrefab == null ? sceneryPrefab : sceneryUIPrefab;
    public List<Theme> Themes => themes;
    public List<DynamicMaterial> DynamicMaterials => dynamicMaterials;
    public string SceneryMusic => sceneryMusic;

    public Color MainColor
    {
        get
        {
            // Uses the first theme's color; cyan is returned when the list is empty or its first
            // entry is null.
            if (themes.Count == 0 || themes[0] == null)
            {
                return Color.cyan;
            }

            return themes[0].MainColor;
        }
    }

    public static IEnumerable<ThemeGroup> LoadAll()
    {
        if (loadedResources == null || !Application.isPlaying)
        {
            loadedResources = new List<ThemeGroup>(Resources.LoadAll<ThemeGroup>("Creation/Themes"));
            // Sorts ascending by order. List.Sort is not stable, so groups with equal order may
            // come back in any order.
            loadedResources.Sort((ThemeGroup x, ThemeGroup y) => x.order.CompareTo(y.Order));
        }

        return loadedResources;
    }
}
