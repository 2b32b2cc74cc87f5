using UnityEngine;

/// <summary>
/// Keeps a scenery mask over its target (the camera): it copies the target's x and y every frame
/// and keeps its own depth. FollowEffect is the same for effects.
/// </summary>
public class FollowMask : MonoBehaviour
{
	public Transform Target { get; set; }

	/// <summary>
	/// Moves onto the target at once. Without a target the mask stays where it is.
	/// </summary>
	public void SetToTarget()
	{
		if (!Target)
		{
			return;
		}

		Vector3 targetPosition = Target.position;
		transform.position = new Vector3(targetPosition.x, targetPosition.y, transform.position.z);
	}

	// After the camera has moved in Update.
	private void LateUpdate()
	{
		SetToTarget();
	}
}
