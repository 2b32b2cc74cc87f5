/*
 * Holds per-theme shader property values for one shared Material and pushes the set that belongs
 * to a chosen Theme onto it. Serialized variants are indexed by Theme in a dictionary. SetTheme
 * looks up a variant, makes sure the Material exists with the right shader, and has the variant
 * write or tween its float, color, vector and texture settings. The Material property builds the
 * Material lazily on first read and applies the current variant, using the group's first theme
 * when none has been chosen yet. In the editor a missing variant is created by copying settings
 * from an existing one.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Level Theme Dynamic Material", order = 300)]
[Serializable]
public class DynamicMaterial : ScriptableObject
{
    public enum RenderTargetType { Sprite, Other }

    [SerializeField] ThemeGroup themeGroup;
    [SerializeField] Shader shader;
    [SerializeField] RenderTargetType renderTarget;
    [SerializeField] List<MaterialVariant> unsortedMaterialVariants = new List<MaterialVariant>();

    /// <summary>
    /// Theme most recently applied by SetTheme. It stays null until then, which makes
    /// GetCurrentVariant fall back to the group's first theme.
    /// </summary>
    Theme currentTheme;
    /// <summary>
    /// Lookup built from unsortedMaterialVariants by ConstructDictionaryIfNeeded. It is built once
    /// in play mode and rebuilt on each use in the editor.
    /// </summary>
    Dictionary<Theme, MaterialVariant> materialVariants;

    /// <summary>
    /// Runtime-created Material that every variant writes into. It is private and not marked for
    /// serialization, so it is created again after a reload.
    /// </summary>
    Material actualMaterial;
    public ThemeGroup ThemeGroup => themeGroup;
    public Shader Shader => shader;
    public RenderTargetType RenderTarget { get { return renderTarget; } set { renderTarget = value; } }

    public Material Material
    {
        get
        {
            // Only the first read creates the Material and applies the current variant; later
            // reads return the cached instance without reapplying anything.
            if (actualMaterial == null)
            {
                actualMaterial = new Material(shader);

                MaterialVariant currentVariant = GetCurrentVariant();

                // Null when the dictionary is empty or when no listed variant matches the chosen
                // theme.
                if (currentVariant == null)
                {
                    Debug.Log("Could not get current material as no variant is assigned as current in DynamicMaterial '" + name + "'");
                    return null;
                }

                if (currentVariant.Theme == null)
                {
                    Debug.Log("Could not get current material as no theme is assigned to the current variant of DynamicMaterial '" + name + "'");
                    return null;
                }

                // SetTheme reuses the Material created above, because
                // GenerateActualMaterialIfNeeded only replaces it when it is null, and it records
                // the theme as current.
                SetTheme(GetCurrentVariant().Theme);
            }

            return actualMaterial;
        }
    }

    /// <summary>
    /// Applies the variant for theme to the Material. It does so instantly when duration is 0 or
    /// outside play mode, and otherwise tweens over duration seconds.
    /// </summary>
    public void SetTheme(Theme theme, float duration = 0f)
    {
        if (theme == null)
        {
            Debug.LogError("Can't set dynamic material theme to null.", this);
            return;
        }

        ConstructDictionaryIfNeeded();

        MaterialVariant materialVariant;

        // In play mode a theme without a variant is refused with a warning; in the editor a new
        // variant is appended to the serialized list instead.
        if (!materialVariants.TryGetValue(theme, out materialVariant))
        {
            if (Application.isPlaying)
            {
                Debug.LogWarning("Can't assign Theme '" + theme.name + "' to DynamicMaterial '" + name + "' as no settings have been set for the variation.");
                return;
            }
            else
            {
                materialVariant = new MaterialVariant
                {
                    Theme = theme,
                };

                // The new variant starts as a copy of the settings of
                // unsortedMaterialVariants.GetLast(). Each setting goes through its copy
                // constructor, so editing the new variant leaves the source's setting objects
                // untouched.
                if (unsortedMaterialVariants.Count > 0)
                {
                    var lastMaterialVariant = unsortedMaterialVariants.GetLast();

                    lastMaterialVariant.FloatSettings.ForEach(x => materialVariant.FloatSettings.Add(new FloatMaterialSetting(x)));
                    lastMaterialVariant.ColorSettings.ForEach(x => materialVariant.ColorSettings.Add(new ColorMaterialSetting(x)));
                    lastMaterialVariant.TextureSettings.ForEach(x => materialVariant.TextureSettings.Add(new TextureMaterialSetting(x)));
                    lastMaterialVariant.VectorSettings.ForEach(x => materialVariant.VectorSettings.Add(new VectorMaterialSetting(x)));
                }

                // The dictionary is not updated here; in the editor it is rebuilt from this list
                // on the next ConstructDictionaryIfNeeded call.
                unsortedMaterialVariants.Add(materialVariant);
            }
        }

        GenerateActualMaterialIfNeeded();
        materialVariant.Apply(actualMaterial, duration);
        // Recorded after Apply so that GetCurrentVariant reports the theme just written.
        currentTheme = theme;
    }

    /// <summary>
    /// Ensures actualMaterial exists and uses the asset's current shader. With no shader assigned,
    /// it leaves actualMaterial as it is.
    /// </summary>
    void GenerateActualMaterialIfNeeded()
    {
        if (shader == null)
        {
            return;
        }

        if (actualMaterial == null)
        {
            actualMaterial = new Material(shader);
        }

        // Swapping the shader in place keeps the same Material instance, so renderers already
        // holding it pick up the change.
        if (actualMaterial.shader != shader)
        {
            actualMaterial.shader = shader;
        }
    }

    /// <summary>
    /// Returns the variant of the current theme, defaulting the current theme to
    /// ThemeGroup.Themes[0] when none is set. It returns null if no variant is keyed or none
    /// matches. For example, with no theme set and two variants, it returns the variant whose Theme
    /// is the group's first theme.
    /// </summary>
    public MaterialVariant GetCurrentVariant()
    {
        if (currentTheme == null)
        {
            ConstructDictionaryIfNeeded();

            if (materialVariants.Count == 0)
            {
                return null;
            }

            currentTheme = themeGroup.Themes[0];
        }

        // Searches the serialized list rather than the dictionary; with duplicate themes the first
        // listed variant wins here, as it does in the dictionary.
        return unsortedMaterialVariants.Find(x => x.Theme == currentTheme);
    }

    /// <summary>
    /// Indexes variants by Theme. In play mode the cached dictionary is kept; in the editor it is
    /// rebuilt on every call so that edits to the list are seen.
    /// </summary>
    void ConstructDictionaryIfNeeded()
    {
        if (materialVariants != null && Application.isPlaying)
        {
            return;
        }

        materialVariants = new Dictionary<Theme, MaterialVariant>();
        var variantsLength = unsortedMaterialVariants.Count;

        for (int i = 0; i < variantsLength; i++)
        {
            var materialVariant = unsortedMaterialVariants[i];

            // Variants without a theme are logged and left out of the lookup.
            if (materialVariant.Theme == null)
            {
                Debug.LogError("Variant at index '" + i + "' has no Theme assigned in DynamicMaterial '" + name + "'.", this);
            }
            else
            {
                // For a repeated theme the earlier variant keeps the key and later ones are
                // ignored.
                if (materialVariants.ContainsKey(materialVariant.Theme))
                {
                    Debug.LogWarning("Dynamic Material '" + name + "' has multiple Variants of the same Theme assigned.", this);
                }
                else
                {
                    materialVariants.Add(materialVariant.Theme, materialVariant);
                }
            }
        }
    }

    #region Settings

    /// <summary>
    /// One named shader property plus the value to write; subclasses carry the typed value and the
    /// matching Material setter.
    /// </summary>
    [Serializable]
    public abstract class MaterialSetting
    {
        [SerializeField] public string PropertyName;

        public string PrettyPropertyName
        {
            get
            {
                // Removes every underscore, so "_Main_Color" becomes "MainColor".
                return PropertyName.Replace("_", string.Empty);
            }
        }

        public MaterialSetting() { }

        public MaterialSetting(string propertyName)
        {
            PropertyName = propertyName;
        }

        public abstract void Set(Material material);
        /// <summary>
        /// Animates the property from its current value to the stored one over duration seconds.
        /// </summary>
        public abstract void Tween(Material material, float duration = 0f);
    }

    [Serializable]
    public class FloatMaterialSetting : MaterialSetting
    {
        [SerializeField] public float Value;

        public FloatMaterialSetting(FloatMaterialSetting setting) : base(setting.PropertyName)
        {
            Value = setting.Value;
        }

        public FloatMaterialSetting() { }

        public override void Set(Material material)
        {
            material.SetFloat(PropertyName, Value);
        }

        public override void Tween(Material material, float duration = 0f)
        {
            // DOTween's DOFloat starts a tween from the Material's present value toward Value
            // rather than setting it at once; the color and vector versions below work the same
            // way.
            material.DOFloat(Value, PropertyName, duration);
        }
    }

    [Serializable]
    public class ColorMaterialSetting : MaterialSetting
    {
        [SerializeField] public Color Value;

        public ColorMaterialSetting(ColorMaterialSetting setting) : base(setting.PropertyName)
        {
            Value = setting.Value;
        }

        public ColorMaterialSetting() { }

        public override void Set(Material material)
        {
            material.SetColor(PropertyName, Value);
        }

        public override void Tween(Material material, float duration = 0f)
        {
            material.DOColor(Value, PropertyName, duration);
        }
    }

    [Serializable]
    public class VectorMaterialSetting : MaterialSetting
    {
        [SerializeField] public Vector4 Value;

        public VectorMaterialSetting(VectorMaterialSetting setting) : base(setting.PropertyName)
        {
            Value = setting.Value;
        }

        public VectorMaterialSetting() { }

        public override void Set(Material material)
        {
            material.SetVector(PropertyName, Value);
        }

        public override void Tween(Material material, float duration = 0f)
        {
            material.DOVector(Value, PropertyName, duration);
        }
    }

    [Serializable]
    public class TextureMaterialSetting : MaterialSetting
    {
        [SerializeField] public Texture Value;

        public TextureMaterialSetting(TextureMaterialSetting setting) : base(setting.PropertyName)
        {
            Value = setting.Value;
        }

        public TextureMaterialSetting() { }

        public override void Set(Material material)
        {
            material.SetTexture(PropertyName, Value);
        }

        public override void Tween(Material material, float duration = 0f)
        {
            // NOTE: Texture assignments don't need to be tweened.
            material.SetTexture(PropertyName, Value);
        }
    }

    [Serializable]
    public class MaterialVariant
    {
        [SerializeField] public Theme Theme;

        [SerializeField] public List<FloatMaterialSetting> FloatSettings = new List<FloatMaterialSetting>();
        [SerializeField] public List<ColorMaterialSetting> ColorSettings = new List<ColorMaterialSetting>();
        [SerializeField] public List<VectorMaterialSetting> VectorSettings = new List<VectorMaterialSetting>();
        [SerializeField] public List<TextureMaterialSetting> TextureSettings = new List<TextureMaterialSetting>();

        /// <summary>
        /// Writes every setting to material, grouped by kind in the order floats, colors, vectors,
        /// textures.
        /// </summary>
        public void Apply(Material material, float duration = 0f)
        {
            bool isPlaymode = Application.isPlaying;

            // Tweens run only in play mode with a positive duration. A duration of 0, or any call
            // in the editor, sets the values immediately.
            if (isPlaymode && duration > 0f)
            {
                FloatSettings.ForEach(x => x.Tween(material, duration));
                ColorSettings.ForEach(x => x.Tween(material, duration));
                VectorSettings.ForEach(x => x.Tween(material, duration));
                TextureSettings.ForEach(x => x.Tween(material, duration));
            }
            else
            {
                FloatSettings.ForEach(x => x.Set(material));
                ColorSettings.ForEach(x => x.Set(material));
                VectorSettings.ForEach(x => x.Set(material));
                TextureSettings.ForEach(x => x.Set(material));
            }
        }

        /// <summary>
        /// Maps T to the matching typed list and returns the setting named propertyName, creating
        /// it if it is absent. Any other MaterialSetting subtype yields null.
        /// </summary>
        public MaterialSetting GetOrCreateSetting<T>(string propertyName, Action onCreate) where T : MaterialSetting
        {
            Type type = typeof(T);

            if (type == typeof(FloatMaterialSetting))
            {
                return GetOrCreateSetting(propertyName, FloatSettings, onCreate);
            }

            if (type == typeof(ColorMaterialSetting))
            {
                return GetOrCreateSetting(propertyName, ColorSettings, onCreate);
            }

            if (type == typeof(VectorMaterialSetting))
            {
                return GetOrCreateSetting(propertyName, VectorSettings, onCreate);
            }

            if (type == typeof(TextureMaterialSetting))
            {
                return GetOrCreateSetting(propertyName, TextureSettings, onCreate);
            }

            return null;
        }

        /// <summary>
        /// Matches on the exact property name and returns the first hit. onCreate runs before a new
        /// setting is made and appended.
        /// </summary>
        MaterialSetting GetOrCreateSetting<T>(string propertyName, List<T> settingsList, Action onCreate) where T : MaterialSetting, new()
        {
            var setting = settingsList.Find(x => x.PropertyName == propertyName);

            if (setting == null)
            {
                onCreate?.Invoke();

                setting = new T
                {
                    PropertyName = propertyName
                };

                settingsList.Add(setting);
            }

            return setting;
        }
    }

    #endregion
}
