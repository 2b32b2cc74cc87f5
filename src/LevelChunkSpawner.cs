/*
 * A spawner for one level chunk prefab that can place itself so its left anchor meets its left
 * neighbor's right anchor. An anchor's world position is the spawner position plus the prefab
 * anchor's offset from the prefab root; without a prefab, the spawner position is used. Flags mark
 * spawnpoint or finish chunks, and a forced variation index pins decoration variations.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LevelChunkSpawner : PrefabSpawner, IHierarchyIcon
{
	[SerializeField]
	[HideInInspector]
	public bool IsPartOfSpawnpoint;

	[HideInInspector]
	[SerializeField]
	public bool IsPartOfFinish;

	[SerializeField]
	[HideInInspector]
	public int ForceVariationIndex = -1;

	/// <summary>
	/// Spawnpoint takes precedence over finish, and both take precedence over a forced-variation
	/// lock.
	/// </summary>
	public string HierarchyIconName
	{
		get
		{
			if (IsPartOfSpawnpoint)
			{
				return "Spawnpoint";
			}
			if (IsPartOfFinish)
			{
				return "Finish";
			}
			if (ForceVariationIndex != -1)
			{
				return "Lock";
			}
			return null;
		}
	}

	public LevelChunk GetSpawnedLevelChunk()
	{
		if (spawnedObject == null)
		{
			return null;
		}
		return spawnedObject.GetComponent<LevelChunk>();
	}

	/// <summary>
	/// Moves by the gap between the anchors plus offset: a neighbor right anchor at (20,3) and an
	/// own left anchor at (15,1) shift this spawner by (5,2).
	/// </summary>
	public void UpdatePosition(LevelChunkSpawner leftNeighbor, Vector3 offset)
	{
		base.transform.position += leftNeighbor.GetRightAnchorPosition() - GetLeftAnchorPosition() + offset;
	}

	public void UpdateName()
	{
		if (GetPrefab() == null)
		{
			base.name = "Spawner: ERROR";
		}
		else
		{
			base.name = "Spawner: " + GetPrefab().name;
		}
	}

	public LevelChunk GetLevelChunkPrefab()
	{
		if (GetPrefab() == null)
		{
			return null;
		}
		return GetPrefab().GetComponent<LevelChunk>();
	}

	private Vector3 GetLeftAnchorPosition()
	{
		if (GetLevelChunkPrefab() == null)
		{
			return base.transform.position;
		}
		return base.transform.position + ((Vector3)GetLevelChunkPrefab().AnchorLeft - GetLevelChunkPrefab().transform.position);
	}

	private Vector3 GetRightAnchorPosition()
	{
		if (GetLevelChunkPrefab() == null)
		{
			return base.transform.position;
		}
		return base.transform.position + ((Vector3)GetLevelChunkPrefab().AnchorRight - GetLevelChunkPrefab().transform.position);
	}
}
