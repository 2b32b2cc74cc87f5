/*
 * Renders orthographic pictures of level chunks and saves them as PNG files. CreatePictureOfArea
 * finds the world-space bounds of each non-plane surface point and adds padding that depends on
 * the theme. It then places a temporary camera over that box and captures it through CameraHelper
 * at 4 pixels per unit, capped at 2048 wide, before destroying the camera.
 * SaveAndDestroyOverviewPicture writes a texture to disk and then destroys it, so the caller must
 * not use the texture after that call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class OverviewHelper
{
    /// <summary>
    /// Puts the new camera 10 units back on z; with its default rotation it looks along +z toward
    /// the level.
    /// </summary>
    private const float CAMERA_OFFSET_Z = -10f;

    /// <summary>
    /// Padding in world units around the bounds; cave themes use 10 left and 10 up instead of 0 and
    /// 28.
    /// </summary>
    private const float LEVEL_PADDING_X_LEFT = 0f;
    private const float LEVEL_PADDING_X_LEFT_CAVE = 10f;
    private const float LEVEL_PADDING_Y_UP = 28f;
    private const float LEVEL_PADDING_Y_UP_CAVE = 10f;
    private const float LEVEL_PADDING_X_RIGHT = 10f;
    private const float LEVEL_PADDING_Y_BOTTOM = 6f;

    // Picture dimensions
    private const int LEVEL_PIXELS_PER_UNIT = 4;
    private const int LEVEL_PIXELS_MAX_WIDTH = 2048;

    public const string CAVE_BACKGROUND_HIDER_PREFAB_PATH =
        "Assets/Editor Default Resources/WorldOverview/ClearBackgroundQuad.prefab";

    private static readonly bool hideDecorations = false;
    private static readonly Color levelBackgroundColor = new Color(0.87f, 0.9f, 0.9f);

    public static Texture2D CreatePictureOfArea(
        List<LevelChunk> levelChunks, bool useSidePadding,
        out float startProgress, out float endProgress)
    {
        startProgress = 0f;
        endProgress = 0f;

        // Hide decorations
        if (OverviewHelper.hideDecorations == true)
        {
            foreach (LevelChunk levelChunk in levelChunks)
            {
                ThemedDecoration[] decorations = levelChunk.GetComponentsInChildren<ThemedDecoration>();
                foreach (ThemedDecoration decoration in decorations)
                {
                    decoration.gameObject.SetActive(false);
                }
            }
        }

        if (levelChunks.Count == 0)
        {
            Debug.LogError("Can't create picture of chunks as no chunk is provided.");
            return null;
        }

        // Bounds start at the first point of the first surface in the first chunk, so that chunk
        // must be non-null and must hold a Surface with at least one point.
        Surface firstSurface = levelChunks[0].GetComponentInChildren<Surface>();
        Vector2 bottomLeft = firstSurface.transform.TransformPoint(firstSurface.Points[0].Position);
        Vector2 topRight = bottomLeft;
        foreach (LevelChunk levelChunk in levelChunks)
        {
            if (levelChunk == null)
            {
                Debug.LogWarning("A chunk is null (legacy problem).");
                continue;
            }

            // A chunk with no right connection but with a left one can only widen the bounds
            // horizontally.
            bool flattenOutput =
                levelChunk.ConnectionTypeRight.name == "None" &&
                levelChunk.ConnectionTypeLeft.name != "None";

            Surface[] surfaces = levelChunk.GetComponentsInChildren<Surface>();
            foreach (Surface surface in surfaces)
            {
                if (surface.IsPlane == true)
                {
                    continue;
                }

                int inputIndex = levelChunk.InputSurfaces.IndexOf(surface);
                int outputIndex = levelChunk.OutputSurfaces.IndexOf(surface);

                foreach (Surface.Point point in surface.Points)
                {
                    Vector3 pointPosition = surface.transform.TransformPoint(point.Position);
                    int pointIndex = surface.Points.IndexOf(point);

                    // For input and output surfaces, the end points are replaced by the anchor
                    // plus the connection's ring point offset, so the bounds use that connection
                    // point instead of the raw surface end.
                    if (inputIndex != -1 && pointIndex == 0)
                    {
                        pointPosition =
                            levelChunk.AnchorLeft +
                            levelChunk.ConnectionTypeLeft.SurfaceConnections[inputIndex].RingPointOffsetsToAnchor[1];
                    }

                    if (outputIndex != -1 && pointIndex == surface.Points.Count - 1)
                    {
                        pointPosition =
                            levelChunk.AnchorRight +
                            levelChunk.ConnectionTypeRight.SurfaceConnections[outputIndex].RingPointOffsetsToAnchor[1];
                    }

                    if (flattenOutput == true)
                    {
                        // topRight.y is never below bottomLeft.y, so this y can neither lower the
                        // bottom nor raise the top.
                        pointPosition.y = topRight.y;
                    }

                    bottomLeft = Vector2.Min(bottomLeft, pointPosition);
                    topRight = Vector2.Max(topRight, pointPosition);
                }
            }
        }

        bool useCavePadding = levelChunks[0].GetTheme().ThemeGroup.IsCave;
        Vector2 levelPaddingLeftBottom = new Vector2(useCavePadding == true ? LEVEL_PADDING_X_LEFT_CAVE : LEVEL_PADDING_X_LEFT, LEVEL_PADDING_Y_BOTTOM);
        Vector2 levelPaddingRightTop = new Vector2(LEVEL_PADDING_X_RIGHT, useCavePadding == true ? LEVEL_PADDING_Y_UP_CAVE : LEVEL_PADDING_Y_UP);

        // Without side padding only the x padding is dropped; top and bottom padding stay.
        if (useSidePadding == false)
        {
            levelPaddingLeftBottom.x = 0f;
            levelPaddingRightTop.x = 0f;
        }

        bottomLeft -= levelPaddingLeftBottom;
        topRight += levelPaddingRightTop;

        Camera camera = new GameObject("Overview Camera").AddComponent<Camera>();
        Vector2 cameraPosition = Vector2.Lerp(bottomLeft, topRight, 0.5f);

        camera.transform.position = new Vector3(cameraPosition.x, cameraPosition.y, CAMERA_OFFSET_Z);
        Vector2 overviewDimensions = topRight - bottomLeft;
        // This width-to-height aspect and an orthographic size of half the height make the view
        // cover the padded box exactly.
        camera.aspect = (float)overviewDimensions.x / (float)overviewDimensions.y;
        camera.orthographicSize = 0.5f * overviewDimensions.y;
        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = OverviewHelper.levelBackgroundColor;
        camera.orthographic = true;

        Vector2 requestedTextureSize =
            new Vector2(Mathf.RoundToInt(overviewDimensions.x), Mathf.RoundToInt(overviewDimensions.y)) *
            LEVEL_PIXELS_PER_UNIT;

        // Only the width is capped, and both axes shrink by the same ratio. For example, a 600 by
        // 100 area gives 2400 by 400 pixels, which scales by 2048/2400 to 2048 by 341 after the
        // int casts below.
        if (requestedTextureSize.x > LEVEL_PIXELS_MAX_WIDTH)
        {
            float downsizingRatio = LEVEL_PIXELS_MAX_WIDTH / requestedTextureSize.x;
            requestedTextureSize *= downsizingRatio;
        }

        Texture2D texture = CameraHelper.TakePicture(camera, (int)requestedTextureSize.x, (int)requestedTextureSize.y);
        // The camera is destroyed right after the capture, whether or not a texture came back.
        UnityEngine.Object.DestroyImmediate(camera.gameObject);

        if (texture == null)
        {
            Debug.LogWarning("Could not render level to texture. Texture2D result is null.");
        }

        return texture;
    }

    public static void SaveAndDestroyOverviewPicture(
        Texture2D picture,
        string destinationPath, string filename, int? pictureIndex = null)
    {
        // An index becomes a prefix of the name, e.g. index 3 and filename level give 3_level.png
        // inside destinationPath.
        string pictureIndexString = (pictureIndex.HasValue == false) ? string.Empty : pictureIndex.Value.ToString() + "_";
        string fullFileName = destinationPath + "/" + pictureIndexString + filename + ".png";
        byte[] bytes = picture.EncodeToPNG();
        File.WriteAllBytes(fullFileName, bytes);

        UnityEngine.Object.DestroyImmediate(picture);
    }
}
