/*
 * An edit-mode component that keeps its child chunk spawners laid out end to end. UpdateChunks
 * runs on Awake and on every edit-mode Update. It refinds the spawners and makes a level's main
 * section start with the spawnpoint's chunks and end with the finish's chunks. It then snaps each
 * connectable chunk's left anchor onto the previous chunk's right anchor and tells the enclosing
 * level and survival part to refresh chunk attachments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class LevelChunkSection : MonoBehaviour, IHierarchyIcon
{
	[SerializeField]
	[HideInInspector]
	private List<LevelChunkSpawner> chunkSpawners;

	/// <summary>
	/// A serialized reentrancy guard; Awake clears it, because a stored true would make every later
	/// UpdateChunks return at once.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private bool isUpdating;

	public bool IsShowingLevelChunksPreview { get; private set; }

	public IEnumerable<LevelChunkSpawner> ChunkSpawners
	{
		get
		{
			return chunkSpawners;
		}
	}

	/// <summary>
	/// Inside a level, only the main section counts as a chunk section; outside a level, any
	/// spawner whose chunk has no surface connections marks the section as a boulder section.
	/// </summary>
	public string HierarchyIconName
	{
		get
		{
			Level level = GetComponentInParent<Level>();
			if (level != null)
			{
				return this == level.MainSection ? "ChunkSection" : "BoulderSection";
			}
			return chunkSpawners.Find(x => !ShouldChunkPositionBeUpdated(x)) != null ? "BoulderSection" : "ChunkSection";
		}
	}

	public LevelChunkSpawner AddLevelChunk(LevelChunk chunkPrefab)
	{
		return AddLevelChunk(chunkPrefab, null);
	}

	/// <summary>
	/// Sibling order is chunk order, because the spawner list is rebuilt from child components. The
	/// new spawner goes right after leftNeighbor, or first when there is none. Passing false skips
	/// the refind and Show, so batched inserts can refind once at the end.
	/// </summary>
	public LevelChunkSpawner AddLevelChunk(LevelChunk chunkPrefab, LevelChunkSpawner leftNeighbor, bool refindAndReshowSpawners = true)
	{
		LevelChunkSpawner spawner = new GameObject().AddComponent<LevelChunkSpawner>();
		spawner.transform.SetParent(transform);
		if (leftNeighbor != null)
		{
			spawner.transform.SetSiblingIndex(leftNeighbor.transform.GetSiblingIndex() + 1);
		}
		else
		{
			spawner.transform.SetAsFirstSibling();
		}
		spawner.SetPrefab(chunkPrefab.gameObject);
		if (refindAndReshowSpawners)
		{
			RefindLevelChunkSpawners();
			chunkSpawners.ForEach(x => x.Show());
		}
		return spawner;
	}

	public void UpdateChunks(Level parentLevel = null)
	{
		if (isUpdating)
		{
			return;
		}
		isUpdating = true;
		RefindLevelChunkSpawners();
		ReconstructInnerSection(reconstructSpawnpoint: true, parentLevel);
		ReconstructInnerSection(reconstructSpawnpoint: false, parentLevel);
		foreach (LevelChunkSpawner chunkSpawner in chunkSpawners)
		{
			chunkSpawner.UpdateName();
			// Scaling by Vector2.one, which converts to (1,1,0), zeroes z and keeps x and y.
			chunkSpawner.transform.position = Vector3.Scale(chunkSpawner.transform.position, Vector2.one);
			LevelChunk chunk = chunkSpawner.GetSpawnedLevelChunk();
			if (!(chunk == null))
			{
				chunk.UpdateLevelTheme();
			}
		}
		// Only chunks with surface connections are chained; the others keep their own position,
		// and the chain joins connectable chunks across them. Example: A goes to the local origin,
		// then B's left anchor moves onto A's right anchor.
		List<LevelChunkSpawner> relevantSpawners = chunkSpawners.FindAll(x => ShouldChunkPositionBeUpdated(x));
		if (relevantSpawners.Count > 0)
		{
			relevantSpawners[0].transform.localPosition = Vector3.zero;
		}
		for (int i = 1; i < relevantSpawners.Count; i++)
		{
			relevantSpawners[i].UpdatePosition(relevantSpawners[i - 1], Vector3.zero);
		}
		if (parentLevel == null)
		{
			parentLevel = GetComponentInParent<Level>();
		}
		if (parentLevel != null)
		{
			parentLevel.UpdateChunkAttachments();
		}
		SurvivalPart parent = GetComponentInParent<SurvivalPart>();
		if (parent != null)
		{
			parent.UpdateChunkAttachments();
		}
		isUpdating = false;
	}

	/// <summary>
	/// Runs only for a level's main section. Spawnpoint spawners are compared from the start of the
	/// list and finish spawners from the end: two finish prefabs against five spawners check
	/// spawners 4 and 3 against prefabs 1 and 0. Any count or prefab mismatch rebuilds that group.
	/// </summary>
	private void ReconstructInnerSection(bool reconstructSpawnpoint, Level parentLevel = null)
	{
		bool reconstructFinish = !reconstructSpawnpoint;
		if (parentLevel == null)
		{
			parentLevel = GetComponentInParent<Level>();
			if (parentLevel == null)
			{
				return;
			}
		}
		if (parentLevel.MainSection != this)
		{
			return;
		}
		List<LevelChunk> requiredPrefabs = new List<LevelChunk>();
		// With no spawnpoint or finish the list stays empty, so any spawners flagged for that
		// group are removed.
		if (reconstructSpawnpoint && parentLevel.Spawnpoint != null)
		{
			requiredPrefabs = parentLevel.Spawnpoint.LevelChunks;
		}
		if (reconstructFinish && parentLevel.Finish != null)
		{
			requiredPrefabs = parentLevel.Finish.LevelChunks;
		}
		List<LevelChunkSpawner> innerSpawners = chunkSpawners.FindAll(x => (reconstructSpawnpoint && x.IsPartOfSpawnpoint) || (reconstructFinish && x.IsPartOfFinish));
		if (requiredPrefabs.Count == innerSpawners.Count)
		{
			bool prefabsAreTheSame = true;
			for (int i = 0; i < requiredPrefabs.Count; i++)
			{
				if (reconstructSpawnpoint)
				{
					if (chunkSpawners[i].GetLevelChunkPrefab() != requiredPrefabs[i])
					{
						prefabsAreTheSame = false;
						break;
					}
				}
				else if (chunkSpawners[chunkSpawners.Count - 1 - i].GetLevelChunkPrefab() != requiredPrefabs[requiredPrefabs.Count - 1 - i])
				{
					prefabsAreTheSame = false;
					break;
				}
			}
			if (prefabsAreTheSame)
			{
				return;
			}
		}
		// Walks backwards so RemoveAt does not shift entries still to be visited; DestroyImmediate
		// removes each object before the new spawners are added.
		for (int j = chunkSpawners.Count - 1; j >= 0; j--)
		{
			if ((!reconstructSpawnpoint || chunkSpawners[j].IsPartOfSpawnpoint) && (!reconstructFinish || chunkSpawners[j].IsPartOfFinish))
			{
				LevelChunkSpawner spawner = chunkSpawners[j];
				chunkSpawners.RemoveAt(j);
				if (spawner != null)
				{
					UnityEngine.Object.DestroyImmediate(spawner.gameObject);
				}
			}
		}
		// Spawnpoint chunks start with no neighbor, so the first goes first and each later one
		// goes after the previous; finish chunks chain after the last remaining spawner.
		LevelChunkSpawner neighbor = reconstructSpawnpoint ? null : chunkSpawners.GetLast();
		foreach (LevelChunk requiredPrefab in requiredPrefabs)
		{
			neighbor = AddLevelChunk(requiredPrefab, neighbor, refindAndReshowSpawners: false);
			neighbor.UpdateName();
			neighbor.IsPartOfSpawnpoint = reconstructSpawnpoint;
			neighbor.IsPartOfFinish = reconstructFinish;
		}
		RefindLevelChunkSpawners();
	}

	public LevelChunkSpawner GetFirstLevelChunkSpawner()
	{
		if (chunkSpawners.Count == 0)
		{
			return null;
		}
		return chunkSpawners[0];
	}

	public LevelChunkSpawner GetLastLevelChunkSpawner()
	{
		if (chunkSpawners.Count == 0)
		{
			return null;
		}
		return chunkSpawners.GetLast();
	}

	/// <summary>
	/// Expects spawners ordered by ascending x, each with a spawned chunk. Inside a chunk, height
	/// is surface plus water depth, interpolated between its anchors: left (0,2) with depth 1 and
	/// right (10,4) with depth 0 give 3.5 at x 5. Beyond either end of the row, the nearest end's
	/// value is used.
	/// </summary>
	public float GetAltitudeAtWorldX(float worldX)
	{
		LevelChunk firstChunk = GetFirstLevelChunkSpawner().GetSpawnedLevelChunk();
		if (worldX < firstChunk.AnchorLeft.x)
		{
			return firstChunk.AnchorLeft.y + firstChunk.WaterDepthLeft;
		}
		foreach (LevelChunkSpawner chunkSpawner in chunkSpawners)
		{
			LevelChunk chunk = chunkSpawner.GetSpawnedLevelChunk();
			Vector2 rightAnchor = chunk.AnchorRight;
			if (worldX < chunk.AnchorRight.x)
			{
				Vector2 leftAnchor = chunk.AnchorLeft;
				float lerp = (worldX - leftAnchor.x) / (rightAnchor.x - leftAnchor.x);
				float altitudeLeft = leftAnchor.y + chunk.WaterDepthLeft;
				float depthRight = rightAnchor.y + chunk.WaterDepthRight;
				return Mathf.Lerp(altitudeLeft, depthRight, lerp);
			}
		}
		LevelChunk lastChunk = GetLastLevelChunkSpawner().GetSpawnedLevelChunk();
		return lastChunk.AnchorRight.y + lastChunk.WaterDepthRight;
	}

	/// <summary>
	/// True when either side's connection type has at least one surface connection; a null spawner
	/// or prefab gives false.
	/// </summary>
	public bool ShouldChunkPositionBeUpdated(LevelChunkSpawner chunkSpawner)
	{
		if (chunkSpawner == null)
		{
			return false;
		}
		LevelChunk chunkPrefab = chunkSpawner.GetLevelChunkPrefab();
		if (chunkPrefab == null)
		{
			return false;
		}
		LevelChunkConnectionType connectionTypeLeft = chunkPrefab.ConnectionTypeLeft;
		LevelChunkConnectionType connectionTypeRight = chunkPrefab.ConnectionTypeRight;
		return (connectionTypeLeft != null && connectionTypeLeft.SurfaceConnections.Count > 0) || (connectionTypeRight != null && connectionTypeRight.SurfaceConnections.Count > 0);
	}

	private void Awake()
	{
		isUpdating = false;
		UpdateChunks();
	}

	private void Update()
	{
		if (!Application.isPlaying)
		{
			UpdateChunks();
		}
	}

	private void RefindLevelChunkSpawners()
	{
		chunkSpawners = this.GetComponentsInChildrenAsList<LevelChunkSpawner>();
	}
}
