using UnityEngine;

/// <summary>
/// If present in a level, the player will get started here instead of Level.Spawnpoint.
/// </summary>
public class LevelSpawnpointOverride : MonoBehaviour, IHierarchyIcon
{
	#region Properties
	/// <summary>
	/// Icon name used for this object in the editor hierarchy.
	/// </summary>
	public string HierarchyIconName
	{
		get
		{
			return "LevelSpawnpoint";
		}
	}
	#endregion

	#region Unity
	private void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "LevelEditor/Spawnpoint.png", false);
	}
	#endregion
}
