using UnityEngine;

/// <summary>
/// Spawns one prefab as its child. Subclasses pick the prefab (a theme's fire, a landmark, a level
/// chunk); the spawned instance is kept with the spawner, so a saved instance is not spawned twice.
/// </summary>
[ExecuteInEditMode]
public abstract class PrefabSpawner : MonoBehaviour
{
	[SerializeField]
	private GameObject prefab;

	[SerializeField]
	[HideInInspector]
	protected GameObject spawnedObject;

	public virtual GameObject GetPrefab()
	{
		return prefab;
	}

	/// <summary>
	/// Only stores the prefab; Show spawns it.
	/// </summary>
	public void SetPrefab(GameObject prefab)
	{
		this.prefab = prefab;
	}

	/// <summary>
	/// Replaces the spawned instance with a fresh one of the current prefab, so a changed prefab or
	/// theme shows at once. Without a prefab nothing is spawned.
	/// </summary>
	public void Show()
	{
		if (spawnedObject != null)
		{
			DestroyImmediate(spawnedObject);
			spawnedObject = null;
		}

		GameObject prefabToSpawn = GetPrefab();
		if (prefabToSpawn == null)
		{
			return;
		}

		spawnedObject = Instantiate(prefabToSpawn, transform);
		// The instance's root sits on the spawner; anchors are measured from there.
		spawnedObject.transform.localPosition = Vector3.zero;
	}

	protected virtual void Awake()
	{
		if (spawnedObject == null)
		{
			Show();
		}
	}
}
