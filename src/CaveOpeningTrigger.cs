/*
 * Turns contact between this object and the "Plane" layer into a parameterless OnPlaneEnter event,
 * through a CollisionDetector that Awake adds or reuses on the same GameObject.
 */
using System;
using UnityEngine;

public class CaveOpeningTrigger : MonoBehaviour
{
    public event Action OnPlaneEnter;

    private CollisionDetector collisionDetector;

    private void Awake()
    {
        collisionDetector = GameObjectHelper.AddOrGetComponent<CollisionDetector>(gameObject);
        collisionDetector.AddListener("Plane", OnCollisionDetectorPlaneEnter, null);
        collisionDetector.SetLayerCollisionDetectionMode("Plane", CollisionDetector.DetectionMode.SingleCollider);
    }

    private void OnEnable()
    {
        // Awake runs before OnEnable, so the detector is already set up when its plane contacts
        // are cleared here.
        collisionDetector.ClearContactColliders("Plane");
    }

    private void OnCollisionDetectorPlaneEnter(Collider2D collider, Vector2 position, Vector2 normal)
    {
        if (OnPlaneEnter != null)
        {
            OnPlaneEnter();
        }
    }
}
