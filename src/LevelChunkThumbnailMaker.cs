/*
 * Frames a level chunk with a square orthographic camera and renders a 512-pixel thumbnail of it
 * in the default theme. UpdateCamera fits the view to the chunk's non-plane surface points and its
 * water points.
 */
using UnityEngine;

public class LevelChunkThumbnailMaker : MonoBehaviour
{
	public const float OFFSET_Z = -10f;

	private const int RESOLUTION = 512;

	private const float SIZE_MIN = 10f;

	public void UpdateName()
	{
		base.gameObject.name = "ThumbnailMaker";
	}

	/// <summary>
	/// The theme is swapped for the render and then set back, so the chunk is left as it was.
	/// </summary>
	public Texture2D TakePicture(LevelChunk chunk)
	{
		Theme theme = chunk.Theme;
		chunk.Theme = Theme.GetDefault();
		chunk.UpdateLevelTheme();
		Camera cam = UpdateCamera(chunk);
		Texture2D thumbnail = CameraHelper.TakePicture(cam, RESOLUTION, RESOLUTION);
		chunk.Theme = theme;
		chunk.UpdateLevelTheme();
		return thumbnail;
	}

	public Camera UpdateCamera(LevelChunk chunk)
	{
		Surface[] surfaces = chunk.GetComponentsInChildren<Surface>();
		Vector3 boundsMin = Vector3.zero;
		Vector3 boundsMax = Vector3.zero;
		// Bounds start at the first surface's first point, even if that surface is a plane, so the
		// origin is not pulled in; with no points they stay at zero and the camera centers on the
		// origin.
		if (surfaces.Length > 0 && surfaces[0].Points.Count > 0)
		{
			Vector3 worldPosition = surfaces[0].transform.TransformPoint(surfaces[0].Points[0].Position);
			boundsMin = worldPosition;
			boundsMax = worldPosition;
		}
		Surface[] array = surfaces;
		foreach (Surface surface in array)
		{
			if (surface.IsPlane)
			{
				continue;
			}
			foreach (Surface.Point point in surface.Points)
			{
				Vector3 pointWorldPosition = surface.transform.TransformPoint(point.Position);
				boundsMin = Vector3.Min(boundsMin, pointWorldPosition);
				boundsMax = Vector3.Max(boundsMax, pointWorldPosition);
			}
			foreach (Surface.Water water in surface.Waters)
			{
				Vector2[] points = water.Points.ToArray();
				foreach (Vector2 localPosition in points)
				{
					Vector3 waterWorldPosition = surface.transform.TransformPoint(localPosition);
					boundsMin = Vector3.Min(boundsMin, waterWorldPosition);
					boundsMax = Vector3.Max(boundsMax, waterWorldPosition);
				}
			}
		}
		// Equal z makes the distance below measure only x and y.
		boundsMin.z = boundsMax.z;
		Vector3 center = Vector3.Lerp(boundsMin, boundsMax, 0.5f);
		Vector3 cameraPosition = base.transform.position;
		cameraPosition.x = center.x;
		cameraPosition.y = center.y;
		cameraPosition.z = -10f;
		base.transform.position = cameraPosition;
		base.transform.forward = Vector3.forward;
		Camera cam = GetComponent<Camera>();
		if (cam == null)
		{
			cam = base.gameObject.AddComponent<Camera>();
		}
		cam.aspect = 1f;
		cam.clearFlags = CameraClearFlags.Depth;
		cam.orthographic = true;
		// Half the bounds diagonal, at least 10: bounds from (0,0) to (30,40) give size 25, a
		// 50-unit square view centered at (15,20).
		cam.orthographicSize = Mathf.Max(SIZE_MIN, Vector3.Distance(boundsMin, boundsMax) * 0.5f);
		return cam;
	}
}
