/*
 * A spawner for a fire whose prefab, chosen by fire type, comes from the theme of the enclosing
 * survival part, otherwise the enclosing level, otherwise the default theme.
 */
using UnityEngine;

[RequireComponent(typeof(ChunkAttachment))]
public class FireSpawner : PrefabSpawner, IHierarchyIcon
{
	public enum FireType
	{
		Default = 0,
		NoSmoke = 2
	}

	[SerializeField]
	public FireType Type;

	public Fire SpawnedFire
	{
		get
		{
			return spawnedObject.GetComponent<Fire>();
		}
	}

	public string HierarchyIconName
	{
		get
		{
			return "Fire";
		}
	}

	public override GameObject GetPrefab()
	{
		Theme levelTheme = GetLevelTheme();
		Fire firePrefab = levelTheme.GetFirePrefab(Type);
		return firePrefab.gameObject;
	}

	/// <summary>
	/// A survival part parent wins over a level parent when both enclose the spawner.
	/// </summary>
	private Theme GetLevelTheme()
	{
		SurvivalPart parentSurvivalPart = GetComponentInParent<SurvivalPart>();
		if (parentSurvivalPart != null)
		{
			return parentSurvivalPart.GetTheme();
		}
		Level parentLevel = GetComponentInParent<Level>();
		if (parentLevel != null)
		{
			return parentLevel.GetTheme();
		}
		return Theme.GetDefault();
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawIcon(base.transform.position, "LevelEditor/FireIcon.png", false);
	}
}
