/*
 * Keeps a decoration on the surface of its scenery layer and hides it where the slope is too
 * steep. Initialize must run first, because it records the layer, the starting z rotation and the
 * starting x used as an offset by ResetPosition.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SceneryDecoration : MonoBehaviour
{
    [SerializeField]
    [Range(0f, 85f)]
    private float maxAngle = 45f;
    [SerializeField]
    private float altitudeOffset;

    [SerializeField]
    private bool updateAltitude = true;
    [SerializeField]
    private bool followRotation;
    private SceneryLayer sceneryLayer;
    private float startLocalRotationZ;
    private float startCameraOffsetX;

    public float MaxAngle
    {
        get { return maxAngle; }
    }

    public void Initialize(SceneryLayer sceneryLayer)
    {
        this.sceneryLayer = sceneryLayer;

        startLocalRotationZ = transform.localRotation.eulerAngles.z;
        startCameraOffsetX = transform.position.x;
    }

    public void ResetPosition()
    {
        transform.position = transform.position.SetX(SingletonMonoBehaviour<CameraPositioner>.Instance.MaxPositionX + startCameraOffsetX);
    }

    public void UpdateAltitude()
    {
        float angle;
        var altitude = sceneryLayer.GetAltitudeAtX(transform.position.x, out angle);

        // Both slopes count: with maxAngle 45, an angle of 50 or -50 hides the object and returns
        // before it is moved.
        gameObject.SetActive(Mathf.Abs(angle) < maxAngle);

        if (!gameObject.activeSelf)
        {
            return;
        }

        if (followRotation)
        {
            // Sets the world rotation to the recorded local start rotation plus the slope angle.
            transform.eulerAngles = new Vector3(0, 0, startLocalRotationZ + angle);
        }

        if (updateAltitude)
        {
            transform.position = transform.position.SetY(altitude + altitudeOffset);
        }
    }
}
