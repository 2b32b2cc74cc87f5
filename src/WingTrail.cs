/*
 * Sets a wing trail's length as the TrailRenderer time in seconds, starting at zero so nothing
 * shows until SetLength is called.
 */
using UnityEngine;

public class WingTrail : MonoBehaviour
{
    [SerializeField] private TrailRenderer trailRenderer;

    public void SetLength(float length)
    {
        trailRenderer.time = length;
    }

    private void Awake()
    {
        trailRenderer.time = 0;
    }
}
