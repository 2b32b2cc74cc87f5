/*
 * Renders a camera once into a temporary render texture, optionally with another culling mask, and
 * copies the pixels into a new RGBA32 texture for the caller, then restores the camera.
 */
using UnityEngine;

public static class CameraHelper
{
	public static Texture2D TakePicture(this Camera camera, int width, int height)
	{
		return TakePicture(camera, width, height, camera.cullingMask);
	}

	public static Texture2D TakePicture(this Camera camera, int width, int height, LayerMask mask)
	{
		bool enabled = camera.enabled;
		camera.enabled = true;

		// Replace camera values
		int cullingMask = camera.cullingMask;
		camera.cullingMask = mask;

		RenderTexture renderTexture = new RenderTexture(width, height, 32);
		camera.targetTexture = renderTexture;
		Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
		camera.Render();
		// Read screen contents into the texture
		RenderTexture.active = renderTexture;
		// ReadPixels reads from the active render texture, so it must come after Render and the
		// activation above.
		texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		// Restore camera values
		camera.targetTexture = null;
		RenderTexture.active = null;
		GameObject.DestroyImmediate(renderTexture);
		camera.enabled = enabled;
		camera.cullingMask = cullingMask;
		// Apply
		texture.Apply();
		return texture;
	}
}
