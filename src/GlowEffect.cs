/*
 * Copies Target's position every physics step and destroys itself once Target is gone.
 */
using UnityEngine;

public class GlowEffect : MonoBehaviour
{
    public Transform Target;

    void FixedUpdate()
    {
        if (!Target)
        {
            Destroy(gameObject);
            return;
        }
        
        transform.position = Target.position;
    }
}
