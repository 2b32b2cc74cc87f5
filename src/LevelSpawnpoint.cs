using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Start of a level: where and how the plane starts, and the level chunks that begin the level's
/// main section. LevelFinish holds the chunks that end it.
/// </summary>
[CreateAssetMenu(menuName = "PriteTix/Level Spawnpoint", order = 100)]
public class LevelSpawnpoint : ScriptableObject
{
	#region Fields
	[SerializeField]
	public Vector2 SpawnPosition;

	/// <summary>
	/// The plane's start angle in radians.
	/// </summary>
	[SerializeField]
	public float Angle;

	/// <summary>
	/// False when the plane starts on the ground, e.g. on a runway chunk.
	/// </summary>
	[SerializeField]
	public bool StartsFlying;

	[SerializeField]
	public List<LevelChunk> LevelChunks;
	#endregion
}
