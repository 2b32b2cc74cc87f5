/*
 * Drives a kinematic Rigidbody2D through one of three motions: continuous rotation, eased
 * back-and-forth rotation between two angles, or eased back-and-forth movement between two points
 * in parent space. Awake precomputes the angle and distance that normalize time into a 0–1
 * ping-pong phase, and Update converts the object's age into that phase each frame. A static list
 * of live instances lets ResetAll restart every motion together.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// General component for basic object motions like rotation and oscillating up and down.
/// </summary>
public class MotionObject : MonoBehaviour
{
	#region Constants
	public enum Mode
	{
		/// <summary>
		/// Full rotation
		/// </summary>
		FullRotation = 0,

		/// <summary>
		/// Limited rotation, ping-pong.
		/// </summary>
		PingPongRotation = 1,

		/// <summary>
		/// Ping-pong between given positions.
		/// </summary>
		PingPongPosition = 2,
	}
	#endregion

	#region Fields
	[SerializeField]
	private Mode mode;
	[SerializeField]
	private EasingType easeType;
	[SerializeField]
	private float speed;
	[SerializeField]
	private float startRotation;
	[SerializeField]
	private float endRotation;

	[SerializeField]
	private Vector2 startPosition;
	[SerializeField]
	private Vector2 endPosition;

	private Rigidbody2D myRigidbody;
	private float age;
	private float initializeRotation;

	private Quaternion startRotationQuaternion;
	private Quaternion endRotationQuaternion;

	private float deltaRotation;
	private float deltaPosition;
	#endregion

	#region Properties
	public Mode MotionMode { get { return mode; } }
	#endregion

	#region Static
	/// <summary>
	/// Filled in Awake and emptied in OnDestroy, so ResetAll only reaches live objects.
	/// </summary>
	private static readonly List<MotionObject> instances = new List<MotionObject>();

	public static void ResetAll()
	{
		foreach (var instance in instances)
		{
			instance.age = 0f;
			// Update adds this frame's deltaTime first, so age ends at one frame's time, not
			// exactly zero, and each object snaps to its start pose at once.
			instance.Update();
		}
	}
	#endregion

	#region Unity
	private void Awake()
	{
		myRigidbody = GameObjectHelper.GetOrCreateComponent<Rigidbody2D>(gameObject);
		// Kinematic, so MoveRotation and MovePosition drive the body without physics forces
		// pushing it.
		myRigidbody.isKinematic = true;

		// Let the object's original rotation define the rotation deltas.
		initializeRotation = transform.rotation.eulerAngles.z;
		startRotationQuaternion = Quaternion.Euler(Vector3.forward * startRotation);
		endRotationQuaternion = Quaternion.Euler(Vector3.forward * endRotation);
		
		// Precalculate the delta values for speed optimization.
		deltaRotation = Quaternion.Angle(startRotationQuaternion, endRotationQuaternion);
		deltaPosition = Vector2.Distance(startPosition, endPosition);

		instances.Add(this);
	}

	private void OnDestroy()
	{
		instances.Remove(this);
	}

	private void Update()
	{
		age += Time.deltaTime;

		switch (mode)
		{
			case Mode.FullRotation:
				myRigidbody.MoveRotation(age * speed);
				break;
			case Mode.PingPongRotation:
				// The phase advances speed degrees per second across the angle between the two
				// rotations: with a 90 degree span and speed 45, t reaches 1 after 2 seconds and
				// returns to 0 after 4.
				var t = Mathf.PingPong((initializeRotation + age * speed) / deltaRotation, 1f);
				var ease = EasingHelper.Ease(easeType, t);
				myRigidbody.MoveRotation(Quaternion.Slerp(startRotationQuaternion, endRotationQuaternion, ease).eulerAngles.z);
				break;
			case Mode.PingPongPosition:
				var t2 = Mathf.PingPong((age * speed) / deltaPosition, 1f);
				var ease2 = EasingHelper.Ease(easeType, t2);
				// The start and end points are read in the parent's local space, so this mode
				// needs a parent transform; a span of 4 units at speed 2 takes 2 seconds one way.
				var worldPosition = (Vector2)transform.parent.TransformPoint(Vector2.Lerp(startPosition, endPosition, ease2));
				myRigidbody.MovePosition(worldPosition);
				break;
			default:
				break;
		}
	}
	#endregion
}
