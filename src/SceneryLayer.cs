/*
 * Draws a background layer as a strip mesh that follows the camera sideways, with heights sampled
 * from an AbstractLevel at segment boundaries plus a repeating hill wave, and wraps child
 * decorations around so they stay near the camera. The layer is centred on the camera's
 * MaxPositionX and then moved in whole segment widths by StreamAltitudes each frame. When it moves
 * right, the leftmost sample is dropped and a new one is sampled on the right. The altitudes list
 * holds segmentCount + 1 samples that GetAltitudeAtX interpolates and RegenerateMesh turns into
 * vertices. Decorations stay sorted by x so streaming only checks the ends of the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SceneryLayer : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private Renderer layerRenderer;

    [Header("Position")]
    [SerializeField]
    private float positionZ;

    [Header("Shape")]
    [SerializeField]
    [Range(1, 500)]
    private float segmentHeight;

    [SerializeField]
    [Range(1, 300)]
    private float segmentWidth;

    [SerializeField]
    [Range(1, 10)]
    private int segmentCount;

    [Space]
    [SerializeField]
    [Range(1, 100)]
    private float stripHeight;

    [SerializeField]
    [Range(-100, 100)]
    private float stripOffsetY;

    [SerializeField]
    [Range(1, 10)]
    private int stripCount;

    [Space]
    [SerializeField]
    private float altitudeOffset;

    [Header("Hills")]
    [SerializeField]
    private float hillOffset;

    [SerializeField]
    private float hillsWidth;

    [SerializeField]
    [Range(0f, 1f)]
    private float hillsSmooth;

    [SerializeField]
    private float hillsAmplitude;

    [Header("Decoration Streaming")]
    [SerializeField]
    private float leftEdge;

    [SerializeField]
    private float rightEdge;

    [SerializeField]
    private bool decorationsBehindHills = true;

    private AbstractLevel altitudesTarget;

    private List<SceneryDecoration> decorations = new List<SceneryDecoration>();
    private List<float> altitudes = new List<float>();

    private Mesh generatedFillMesh;
    private float centerX;
    private MeshData meshData;
    private MeshFilter meshFilter;

    public int AltitudesIndex
    {
        get { return 0; }
    }

    public float LeftEdge
    {
        get { return leftEdge; }
    }

    public float RightEdge
    {
        get { return rightEdge; }
    }

    /// <summary>
    /// A decoration leaving past one edge is moved by exactly this distance to the other side.
    /// </summary>
    public float Width
    {
        get { return rightEdge - leftEdge; }
    }

    public void SetAltitudesTarget(AbstractLevel altitudesTarget)
    {
        this.altitudesTarget = altitudesTarget;
        UpdateAltitudes();
    }

    public void UpdateAltitudes()
    {
        // Positions are reset and then sorted again, because streaming relies on the x order.
        SetCenterX(CameraPositioner.Instance.MaxPositionX);

        decorations.ForEach(x => x.ResetPosition());
        decorations.Sort((x, y) => x.transform.position.x.CompareTo(y.transform.position.x));

        RecalculateAllAltitudes();
        RegenerateMesh();
    }

    public float GetAltitudeAtX(float worldX, out float angle)
    {
        angle = 0;

        // Maps worldX to 0 at the layer's left end and segmentCount at its right end; with 4
        // segments of width 100 centred at 0, x = 50 gives 2.5, halfway between altitudes[2] and
        // altitudes[3]. Positions outside the range clamp to the end samples.
        float segmentPosition = 0.5f * segmentCount + (worldX - centerX) / segmentWidth;

        float resultAltitude = 0;
        if (segmentPosition <= 0)
        {
            resultAltitude = altitudes[0];
        }
        else if (segmentPosition >= segmentCount)
        {
            resultAltitude = altitudes.GetLast();
        }
        else
        {
            float localSegmentPosition = segmentPosition % 1.0f;

            int index = Mathf.FloorToInt(segmentPosition);
            float currentAltitude = index < altitudes.Count ? altitudes[index] : 0;
            float nextAltitude = index + 1 < altitudes.Count ? altitudes[index + 1] : 0;

            float relativeAngle = Mathf.Atan((nextAltitude - currentAltitude) / segmentWidth) * Mathf.Rad2Deg;
            // The factor 1 - cos(2πt) is 0 at both segment ends and 2 at the middle, so the tilt
            // is zero at boundaries and twice the slope angle mid-segment.
            angle = relativeAngle * (1.0f - Mathf.Cos(localSegmentPosition * Mathf.PI * 2.0f));

            // The blend between the two samples is eased rather than linear in the segment
            // position.
            float smoothProgress = EasingHelper.EaseInOutSine(localSegmentPosition);
            float interpolatedAltitude = Mathf.Lerp(currentAltitude, nextAltitude, smoothProgress);
            resultAltitude = interpolatedAltitude;
        }

        // hillTurn is the position within a hill period of hillsWidth. The phase runs from 1 -
        // smooth to smooth, so hillsSmooth 1 gives a full cosine from -hillsAmplitude up to
        // +hillsAmplitude and back, while hillsSmooth 0 fixes the phase at one half, giving a
        // constant +hillsAmplitude.
        float hillTurn = MathHelper.Frac((worldX + hillOffset) / hillsWidth, 1);
        float smooth = Mathf.Lerp(0.5f, 1.0f, hillsSmooth);
        float hillProgress = Mathf.Lerp(1.0f - smooth, smooth, hillTurn) * Mathf.PI * 2.0f;
        float hillAmplitude = Mathf.Cos(hillProgress) * hillsAmplitude * -1;

        return resultAltitude + hillAmplitude + altitudeOffset;
    }

    private void Awake()
    {
        decorations = new List<SceneryDecoration>(GetComponentsInChildren<SceneryDecoration>(true));
        decorations.ForEach(x => x.Initialize(this));
        decorations.Sort((x, y) => x.transform.position.x.CompareTo(y.transform.position.x));

        RecalculateAllAltitudes();
        RegenerateMesh();
    }

    private void OnDestroy()
    {
        // Destroy is not allowed outside play mode, so edit mode uses DestroyImmediate.
        if (Application.isPlaying == false)
            DestroyImmediate(generatedFillMesh);
        else
            Destroy(generatedFillMesh);
    }

    private void Update()
    {
        StreamAltitudes();
        StreamDecorations();
    }

    private void StreamAltitudes()
    {
        // A loop rather than an if lets a large camera jump catch up by several segments in one
        // frame; the centre shifts once the camera passes half a segment beyond it.
        while (CameraPositioner.Instance.MaxPositionX > (centerX + 0.5f * segmentWidth))
        {
            SetCenterX(centerX + segmentWidth);

            // Without a target, the centre still moves but the samples are left as they are.
            if (altitudesTarget == null)
                continue;

            // Sample x for the new right end; it lies on the layer's right edge.
            float newX = centerX + 0.5f * segmentCount * segmentWidth;
            float altitude = altitudesTarget.GetAltitudeAtWorldX(newX);

            // Dropping the first sample and appending one keeps segmentCount + 1 entries aligned
            // with the shifted left edge.
            altitudes.RemoveAt(0);
            altitudes.Add(altitude);

            RegenerateMesh();
            // Only the last segment changed, so only decorations from the previous right end
            // onward need new heights.
            UpdateDecorationAltitudesRightFrom(newX - segmentWidth);
        }

        // Moving left only re-centres the layer and does not resample altitudes.
        while (CameraPositioner.Instance.MaxPositionX < (centerX - 0.5f * segmentWidth))
        {
            SetCenterX(centerX - segmentWidth);
        }
    }

    private void UpdateDecorationAltitudesRightFrom(float worldX)
    {
        // The list is sorted by x, so the walk from the right stops at the first decoration left
        // of worldX.
        for (int i = decorations.Count - 1; i >= 0; --i)
        {
            SceneryDecoration decoration = decorations[i];
            if (decoration.transform.position.x < worldX)
            {
                return;
            }

            decoration.UpdateAltitude();
        }
    }

    private void RecalculateAllAltitudes()
    {
        altitudes.Clear();
        // Samples every segment boundary from the layer's left end; 4 segments of width 100
        // centred at 0 sample x = -200, -100, 0, 100 and 200.
        float leftEdge = centerX - 0.5f * segmentCount * segmentWidth;
        for (int i = 0; i < segmentCount + 1; ++i)
        {
            if (altitudesTarget == null)
            {
                // Zeros keep the count at segmentCount + 1, which GetAltitudeAtX and
                // RegenerateMesh index into.
                altitudes.Add(0);
                continue;
            }

            float worldX = leftEdge + i * segmentWidth;
            float altitude = altitudesTarget.GetAltitudeAtWorldX(worldX);
            altitudes.Add(altitude);
        }
        decorations.ForEach(x => x.UpdateAltitude());
    }

    private void StreamDecorations()
    {
        if (decorations.Count == 0)
        {
            return;
        }

        float maxPositionX = CameraPositioner.Instance.MaxPositionX;
        // Each decoration behind the left limit moves right by Width and goes to the end of the
        // list, which keeps the list sorted.
        while (decorations[0].transform.position.x < (maxPositionX + LeftEdge))
        {
            SceneryDecoration decoration = decorations[0];
            UpdateDecorationPosition(decoration, decoration.transform.position.x + Width);
            decorations.RemoveAt(0);
            decorations.Add(decoration);
        }

        SceneryDecoration lastDecoration = decorations[decorations.Count - 1];
        // Mirror case: decorations past the right limit move left by Width and go to the front of
        // the list.
        while (lastDecoration.transform.position.x > (maxPositionX + RightEdge))
        {
            decorations.RemoveAt(decorations.Count - 1);
            decorations.Insert(0, lastDecoration);
            UpdateDecorationPosition(lastDecoration, lastDecoration.transform.position.x - Width);
            lastDecoration = decorations[decorations.Count - 1];
        }
    }

    private void UpdateDecorationPosition(SceneryDecoration decoration, float newX)
    {
        // y is left at zero here before UpdateAltitude is called.
        Vector3 position = Vector3.zero;
        position.x = newX;
        position.z = decoration.transform.position.z;

        decoration.transform.position = position;
        decoration.UpdateAltitude();
    }

    private void RegenerateMesh()
    {
        if (layerRenderer == null)
        {
            return;
        }

        if (meshFilter == null)
        {
            meshFilter = layerRenderer.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                return;
            }
        }

        // In edit mode the mesh and buffers are rebuilt on every call so changed counts in the
        // Inspector resize them; in play mode they are reused.
        if (generatedFillMesh == null || Application.isPlaying == false)
        {
            generatedFillMesh = new Mesh();
            generatedFillMesh.subMeshCount = 2;
        }

        if (meshData == null || Application.isPlaying == false)
        {
            meshData = new MeshData();

            // Four vertices per strip quad plus a lower row of stripCount + 1 per segment; 2
            // segments of 3 strips give 24 + 8 = 32 vertices and 36 indices per submesh.
            int vertexCount = segmentCount * stripCount * 4 + segmentCount * (stripCount + 1);
            meshData.Vertices = new Vector3[vertexCount];
            meshData.Uv1 = new Vector2[vertexCount];
            meshData.Uv2 = new Vector2[vertexCount];

            int triangleCount = segmentCount * (stripCount) * 2 * 3;
            meshData.TopTriangles = new int[triangleCount];
            meshData.BottomTriangles = new int[triangleCount];
        }

        // A unit scale keeps local vertex offsets equal to world units.
        layerRenderer.transform.localScale = Vector3.one;

        float stepWidth = segmentWidth / stripCount;

        // NOTE: Precalculate offsets at sector margins to get smooth transitions between neighboring segments.
        float[] rightHandOffsets = new float[segmentCount * stripCount + 1];

        int vertexOffsetCount = segmentCount * stripCount * 4, middleLayerVertexCoursor = vertexOffsetCount;
        // Evenly spaced samples across the whole width, stored relative to the renderer's y;
        // neighbouring strips read the same entry at their shared edge.
        for(int i = 0; i < rightHandOffsets.Length; i++)
        {
            float localPosition = i / (float)(rightHandOffsets.Length - 1);
            float localX = (-0.5f + localPosition) * segmentCount * segmentWidth;
            float worldX = layerRenderer.transform.position.x + localX;
            float worldAltitude = GetAltitudeAtX(worldX, out float worldAngle);
            float localAltitude = worldAltitude - layerRenderer.transform.position.y;
            rightHandOffsets[i] = localAltitude;
        }

        for (int i = 0; i < segmentCount; ++i)
        {
            // rightEdgeX holds the local x at which segment i starts, counted from the mesh's left
            // end.
            float rightEdgeX = -0.5f * segmentCount * segmentWidth + i * segmentWidth;
            float leftAltitude = altitudes[i];
            float rightAltitude = altitudes[i + 1];

            for (int j = 0; j < stripCount; ++j)
            {
                int index = i * stripCount + j;

                float currentX = rightEdgeX + j * stepWidth;
                float nextX = currentX + stepWidth;

                float currentXnormed = j / (float)stripCount;
                float nextXnormed = (j + 1) / (float)stripCount;

                float currentPointAltitude = rightHandOffsets[index] + stripOffsetY;
                float nextPointAltitude = rightHandOffsets[index + 1] + stripOffsetY;

                int vertexIndex = (i * stripCount + j) * 4;
                // The lower row has stripCount + 1 slots per segment, so neighbouring strips share
                // a vertex there, but segments do not share with each other.
                int middleLayerVertexIndex = middleLayerVertexCoursor + i * (stripCount + 1) + j;

                // Generate base top layer.
                meshData.Vertices[vertexIndex] = new Vector3(currentX + 0, currentPointAltitude + stripHeight);
                meshData.Vertices[vertexIndex + 1] = new Vector3(nextX + 0, nextPointAltitude + stripHeight);
                meshData.Vertices[vertexIndex + 2] = new Vector3(nextX + 0, nextPointAltitude - stripHeight);
                meshData.Vertices[vertexIndex + 3] = new Vector3(currentX + 0, currentPointAltitude - stripHeight);
                // The lower row sits a fixed 100 units below the curve.
                meshData.Vertices[middleLayerVertexIndex] = new Vector3(currentX + 0, currentPointAltitude - 100);
                meshData.Vertices[middleLayerVertexIndex + 1] = new Vector3(nextX + 0, nextPointAltitude - 100);

                meshData.Uv1[vertexIndex] = new Vector2(currentXnormed, 1);
                meshData.Uv1[vertexIndex + 1] = new Vector2(nextXnormed, 1);
                meshData.Uv1[vertexIndex + 2] = new Vector2(nextXnormed, 0);
                meshData.Uv1[vertexIndex + 3] = new Vector2(currentXnormed, 0);
                meshData.Uv1[middleLayerVertexIndex] = new Vector2(currentXnormed, 0);
                meshData.Uv1[middleLayerVertexIndex + 1] = new Vector2(nextXnormed, 0);

                // NOTE: We use uv2 channel only to store altitude for each point.
                // It is required to shape the triangle pattern correctly.
                meshData.Uv2[vertexIndex] = new Vector2(leftAltitude, rightAltitude);
                meshData.Uv2[vertexIndex + 1] = new Vector2(leftAltitude, rightAltitude);
                meshData.Uv2[vertexIndex + 2] = new Vector2(leftAltitude, rightAltitude);
                meshData.Uv2[vertexIndex + 3] = new Vector2(leftAltitude, rightAltitude);
                meshData.Uv2[middleLayerVertexIndex] = new Vector2(leftAltitude, rightAltitude);
                meshData.Uv2[middleLayerVertexIndex + 1] = new Vector2(leftAltitude, rightAltitude);

                // Fill square.
                int triangleIndex = index * 6;
                meshData.TopTriangles[triangleIndex] = vertexIndex;
                meshData.TopTriangles[triangleIndex + 1] = vertexIndex + 1;
                meshData.TopTriangles[triangleIndex + 2] = vertexIndex + 2;
                meshData.TopTriangles[triangleIndex + 3] = vertexIndex;
                meshData.TopTriangles[triangleIndex + 4] = vertexIndex + 2;
                meshData.TopTriangles[triangleIndex + 5] = vertexIndex + 3;

                meshData.BottomTriangles[triangleIndex] = vertexIndex + 3;
                meshData.BottomTriangles[triangleIndex + 1] = vertexIndex + 2;
                meshData.BottomTriangles[triangleIndex + 2] = middleLayerVertexIndex + 1;
                                                        
                meshData.BottomTriangles[triangleIndex + 3] = vertexIndex + 3;
                meshData.BottomTriangles[triangleIndex + 4] = middleLayerVertexIndex + 1;
                meshData.BottomTriangles[triangleIndex + 5] = middleLayerVertexIndex + 0;
            }
        }

        generatedFillMesh.vertices = meshData.Vertices;
        generatedFillMesh.uv = meshData.Uv1;
        generatedFillMesh.uv2 = meshData.Uv2;
        generatedFillMesh.SetTriangles(meshData.TopTriangles, 0);
        generatedFillMesh.SetTriangles(meshData.BottomTriangles, 1);
        generatedFillMesh.RecalculateBounds();

        meshFilter.mesh = generatedFillMesh;
    }

    private void SetCenterX(float newCenterX)
    {
        // The renderer also follows the camera's y, which is why RegenerateMesh subtracts the
        // renderer's y from sampled altitudes.
        centerX = newCenterX;
        if (layerRenderer != null)
        {
            float y = CameraPositioner.Instance.transform.position.y;
            float z = layerRenderer.transform.position.z;
            layerRenderer.transform.position = new Vector3(newCenterX, y, z);
        }
    }

    /// <summary>
    /// Buffers that persist between regenerations in play mode.
    /// </summary>
    private class MeshData
    {
        public Vector3[] Vertices;
        public Vector2[] Uv1;
        public Vector2[] Uv2;
        public int[] TopTriangles;
        public int[] BottomTriangles;
    }
}
