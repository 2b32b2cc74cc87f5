using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks, per physics layer, which trigger colliders this object touches, and tells listeners when
/// a layer is entered or left. Layers are named as in the project's layer settings.
/// </summary>
public class CollisionDetector : MonoBehaviour
{
	/// <summary>
	/// MultipleColliders reports every collider that enters the layer. SingleCollider reports only
	/// the first one, until the layer is left or its contacts are cleared, so an object made of
	/// several colliders enters once.
	/// </summary>
	public enum DetectionMode
	{
		MultipleColliders,
		SingleCollider
	}

	private class Listener
	{
		public Action<Collider2D, Vector2, Vector2> OnEnter;
		public Action OnExit;
	}

	// Small extra length so the cast along the last step still reaches a surface it ended on.
	private const float CONTACT_CAST_MARGIN = 0.1f;

	private readonly Dictionary<int, List<Collider2D>> contactColliders = new Dictionary<int, List<Collider2D>>();
	private readonly Dictionary<int, List<Listener>> listeners = new Dictionary<int, List<Listener>>();
	private readonly Dictionary<int, DetectionMode> detectionModes = new Dictionary<int, DetectionMode>();

	private Vector2 lastStepPosition;
	private bool hasLastStepPosition;

	/// <summary>
	/// onEnter gets the collider, the contact position and the surface normal (zero when it can't
	/// be found); onExit runs once the last collider of the layer has left. Either may be null.
	/// </summary>
	public void AddListener(string layer, Action<Collider2D, Vector2, Vector2> onEnter, Action onExit = null)
	{
		int layerIndex = LayerMask.NameToLayer(layer);
		List<Listener> layerListeners;
		if (!listeners.TryGetValue(layerIndex, out layerListeners))
		{
			layerListeners = new List<Listener>();
			listeners[layerIndex] = layerListeners;
		}
		layerListeners.Add(new Listener { OnEnter = onEnter, OnExit = onExit });
	}

	public void SetLayerCollisionDetectionMode(string layer, DetectionMode mode)
	{
		detectionModes[LayerMask.NameToLayer(layer)] = mode;
	}

	/// <summary>
	/// Works for any layer, listened to or not.
	/// </summary>
	public bool IsInLayer(string layer)
	{
		return GetContacts(LayerMask.NameToLayer(layer)).Count > 0;
	}

	public IEnumerable<Collider2D> GetCollidersInLayer(string layer)
	{
		return new List<Collider2D>(GetContacts(LayerMask.NameToLayer(layer)));
	}

	/// <summary>
	/// Forgets the layer's contacts without calling exit listeners, so the next contact is reported
	/// as a new enter.
	/// </summary>
	public void ClearContactColliders(string layer)
	{
		GetContacts(LayerMask.NameToLayer(layer)).Clear();
	}

	/// <summary>
	/// Forgets all contacts, e.g. after a teleport, without calling exit listeners.
	/// </summary>
	public void ResetStates()
	{
		contactColliders.Clear();
		hasLastStepPosition = false;
	}

	private void FixedUpdate()
	{
		// Trigger messages follow the physics step, so this is the position before the step.
		lastStepPosition = transform.position;
		hasLastStepPosition = true;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		int layerIndex = other.gameObject.layer;
		List<Collider2D> contacts = GetContacts(layerIndex);
		if (contacts.Contains(other))
		{
			return;
		}

		bool wasInLayer = contacts.Count > 0;
		contacts.Add(other);

		if (wasInLayer && GetDetectionMode(layerIndex) == DetectionMode.SingleCollider)
		{
			return;
		}

		List<Listener> layerListeners;
		if (!listeners.TryGetValue(layerIndex, out layerListeners))
		{
			return;
		}

		Vector2 position;
		Vector2 normal;
		FindContact(other, out position, out normal);

		// A copy, so a listener may add listeners or destroy this object.
		foreach (Listener listener in layerListeners.ToArray())
		{
			if (listener.OnEnter != null)
			{
				listener.OnEnter(other, position, normal);
			}
		}
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		int layerIndex = other.gameObject.layer;
		List<Collider2D> contacts = GetContacts(layerIndex);
		if (!contacts.Remove(other) || contacts.Count > 0)
		{
			return;
		}

		List<Listener> layerListeners;
		if (!listeners.TryGetValue(layerIndex, out layerListeners))
		{
			return;
		}

		foreach (Listener listener in layerListeners.ToArray())
		{
			if (listener.OnExit != null)
			{
				listener.OnExit();
			}
		}
	}

	/// <summary>
	/// The layer's contact list, without colliders destroyed while touching.
	/// </summary>
	private List<Collider2D> GetContacts(int layerIndex)
	{
		List<Collider2D> contacts;
		if (!contactColliders.TryGetValue(layerIndex, out contacts))
		{
			contacts = new List<Collider2D>();
			contactColliders[layerIndex] = contacts;
		}
		contacts.RemoveAll(x => x == null);
		return contacts;
	}

	private DetectionMode GetDetectionMode(int layerIndex)
	{
		DetectionMode mode;
		return detectionModes.TryGetValue(layerIndex, out mode) ? mode : DetectionMode.MultipleColliders;
	}

	/// <summary>
	/// Triggers carry no contact points: the point and normal come from casting along this object's
	/// last physics step against the collider's layer. Without movement or a hit, the position is
	/// this object's own and the normal is zero.
	/// </summary>
	private void FindContact(Collider2D other, out Vector2 position, out Vector2 normal)
	{
		position = transform.position;
		normal = Vector2.zero;

		if (!hasLastStepPosition)
		{
			return;
		}

		Vector2 step = position - lastStepPosition;
		float distance = step.magnitude;
		if (distance <= 0.0f)
		{
			return;
		}

		RaycastHit2D hit = Physics2D.Raycast(lastStepPosition, step / distance, distance + CONTACT_CAST_MARGIN, 1 << other.gameObject.layer);
		if (hit && hit.collider == other)
		{
			position = hit.point;
			normal = hit.normal;
		}
	}
}
