using UnityEngine;

/// <summary>
/// Sets the local to world rotation to the inital rotation
/// This is because nested sortable list unnesting modified the local rotation.
/// </summary>
public class UpdateLocalToWorldRotation : MonoBehaviour
{
    [SerializeField]
    private bool updateX;
    [SerializeField]
    private bool updateY;
    [SerializeField]
    private bool updateZ;

    private Vector3 startLocalEuler;

    private void Awake()
    {
        startLocalEuler = transform.localRotation.eulerAngles;
    }

    private void Start()
    {
        // Chosen world axes take the starting local angles, e.g. starting local Y 90 and world Y
        // 180 with updateY give world Y 90. Unchosen axes keep their world value.
        Vector3 euler = transform.rotation.eulerAngles;
        if (updateX)
        {
            euler.x = startLocalEuler.x;
        }
        if (updateY)
        {
            euler.y = startLocalEuler.y;
        }
        if (updateZ)
        {
            euler.z = startLocalEuler.z;
        }
        transform.rotation = Quaternion.Euler(euler);
    }
}
