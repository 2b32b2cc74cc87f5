using UnityEngine;

/// <summary>
/// Base of objects built from prefab spawners (levels and survival parts).
/// </summary>
public abstract class PrefabSpawnerContainer : MonoBehaviour
{
	/// <summary>
	/// Respawns every spawner below, inactive ones included, e.g. after a theme change picks other
	/// prefabs. Spawners inside a replaced instance are destroyed with it and skipped.
	/// </summary>
	protected void ShowPrefabSpawnerPreviews()
	{
		PrefabSpawner[] spawners = GetComponentsInChildren<PrefabSpawner>(true);
		foreach (PrefabSpawner spawner in spawners)
		{
			if (spawner == null)
			{
				continue;
			}
			spawner.Show();
		}
	}
}
