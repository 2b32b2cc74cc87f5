/*
 * Fills the attached Renderer's material slots from a list of DynamicMaterial assets when the
 * component wakes, in the editor as well as in play mode.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class DynamicMaterialRenderer : MonoBehaviour
{
	[SerializeField] DynamicMaterial[] dynamicMaterials = new DynamicMaterial[1];
    public IEnumerable<DynamicMaterial> DynamicMaterials => dynamicMaterials;

    void Awake()
	{
        UpdateRenderer();
	}

    void UpdateRenderer()
    {
        Renderer renderer = GetComponent<Renderer>();

        // Slot i takes dynamicMaterials[i]; null entries leave a null slot so that indices stay
        // aligned.
        var materials = new Material[dynamicMaterials.Length];

        for (int i = 0; i < dynamicMaterials.Length; i++)
        {
            if (dynamicMaterials[i] == null)
            {
                continue;
            }

            materials[i] = dynamicMaterials[i].Material;
        }

        // sharedMaterials receives the assets' Material instances directly, so later SetTheme
        // calls on those assets show on this renderer without reassignment.
        renderer.sharedMaterials = materials;
    }
}
