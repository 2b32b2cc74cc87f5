using UnityEngine;

/// <summary>
/// Keeps the component as the transform position of some other GameObject. Position is updated in the Update() loop.
/// </summary>
public class FollowEffect : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private bool fixedZ;

    /// <summary>
    /// Allows the effect to follow another target object.
    /// </summary>
    public void SetTarget(Transform target)
    {
        this.target = target;
    }

    private void Update()
    {
        // Without a target the object stays where it is.
        if (!target)
        {
            return;
        }

        if (fixedZ)
        {
            // Keeps this object's own depth while copying the target's x and y.
            float zPos = transform.position.z;
            transform.position = target.position;
            transform.position = new Vector3(transform.position.x, transform.position.y, zPos);
        }
        else
        {
            transform.position = target.position;
        }
    }
}
