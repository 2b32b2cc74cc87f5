using UnityEngine;

public class PlaneThumbnailMaker : MonoBehaviour {
    public static readonly Vector3 PlaneRotationEulerAngles = new Vector3(10, 130, -30);
    /// <summary>
    /// Puts the camera this far along negative z from the plane so it looks toward it.
    /// </summary>
    private const float Z_OFFSET = -10;
    private const int RESOLUTION = 512;

    private Camera thumbCamera;
    private GameObject circleBackground;

    /// <summary>
    /// Sets the name of the object. This is required until gamesparks uses a gameobject's name as the uploaded filename.
    /// For now the take picture method uses this to have sequentially numbered uploaded filenames.
    /// </summary>
    public void UpdateName()
    {
        gameObject.name = "ThumbnailMaker";
    }

    public Texture2D TakePicture(Plane plane)
    {
        SetupCamera(plane);
        return CameraHelper.TakePicture(thumbCamera, RESOLUTION, RESOLUTION);
    }

    public void SetupCamera(Plane plane, bool addBackgroundImage = false)
    {
        // set relative transform
        transform.position = plane.transform.position + new Vector3(plane.ThumbnailCameraOffset.x,
        plane.ThumbnailCameraOffset.y,
        Z_OFFSET);

        // set camera component params
        thumbCamera = GetComponent<Camera>();
        if (thumbCamera == null) {
            thumbCamera = gameObject.AddComponent<Camera>();
        }
        thumbCamera.aspect = 1;
        thumbCamera.clearFlags = CameraClearFlags.Depth;
        // Orthographic size is half the visible height, so ThumbnailCameraSize is the full height
        // of the square shot: a size of 6 shows 6 units.
        thumbCamera.orthographicSize = plane.ThumbnailCameraSize * 0.5f;
        thumbCamera.orthographic = true;
    }

    void Awake()
    {
        // Drops any preset cameras. SetupCamera adds its own camera when it is needed.
        foreach (Camera camera in GetComponents<Camera>())
        {
            Destroy(camera);
        }
    }
}
