using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Destroys, with its object, the material copies its renderers made at runtime (reading
/// Renderer.materials copies them), which the engine would otherwise keep. The original materials
/// are assets and are left alone.
/// </summary>
public class AutoDestroyMaterials : MonoBehaviour
{
	private readonly List<Material> originalMaterials = new List<Material>();
	private readonly List<Material> materialInstances = new List<Material>();
	private Renderer[] renderers;

	// Runs when the component is added, before the owner reads materials, so only the assets are
	// seen here.
	private void Awake()
	{
		renderers = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer renderer in renderers)
		{
			originalMaterials.AddRange(renderer.sharedMaterials);
		}
	}

	private void Start()
	{
		CollectInstances();
	}

	private void OnDestroy()
	{
		CollectInstances();

		foreach (Material material in materialInstances)
		{
			if (material != null)
			{
				Destroy(material);
			}
		}
		materialInstances.Clear();
	}

	private void CollectInstances()
	{
		if (renderers == null)
		{
			return;
		}

		foreach (Renderer renderer in renderers)
		{
			// Children destroyed first leave their materials to the copy taken in Start.
			if (renderer == null)
			{
				continue;
			}

			foreach (Material material in renderer.sharedMaterials)
			{
				if (material != null && !originalMaterials.Contains(material) && !materialInstances.Contains(material))
				{
					materialInstances.Add(material);
				}
			}
		}
	}
}
