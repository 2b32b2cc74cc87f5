/*
 * Builds a layered 2D terrain piece from the editable Points. Each point is pushed along its
 * averaged normal by per-ring offsets to form the flat, edge, clay and vertical rings, which
 * UpdateMesh stitches into strips and closes into a fill polygon that also shapes the
 * PolygonCollider2D. Contiguous runs of HasWater points share a WaterId and a Water entry;
 * UpdateWaters re-derives those ids and the Waters list from the flags, and UpdateMesh then reads
 * them to build, for each water, its own rings, fill, trigger collider and line collider under a
 * freshly made "Waters" child. Under a LevelChunk, UpdateMesh either records its ring end vertices
 * as offsets to the chunk's anchors or snaps its ring ends onto offsets already stored there.
 * Point keeps per-ring offsets clamped into ring order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Runs in edit mode as well as play mode, so Awake and Start also fire in the editor; the required
/// components are fetched in Initialize and written on every UpdateMesh.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(PolygonCollider2D))]
public class Surface : MonoBehaviour
{
    /// <summary>
    /// Serialized identifier exposed through Id; Initialize fills it when it is null or empty.
    /// </summary>
    [SerializeField]
    private string                     id;

    /// <summary>
    /// When set, UpdateMesh skips the ring strips, fills from the edge ring with PlaneRingType's
    /// colour and UV band, gives the collider a single point and moves the object back in z.
    /// </summary>
    [SerializeField]
    public  bool                       IsPlane;

    [SerializeField]
    public  bool                       UsePlaneIslandColors;

    [SerializeField]
    public  bool                       RebuildMeshEveryUpdate;

    /// <summary>
    /// Rebuilt by each UpdateMesh as offsets of ring end vertices from the edge ring's first
    /// vertex. Entries 0 to 3 are the flat, edge, clay and vertical rings; entries 4 to 9 are the
    /// six rings of a water that starts at Points[0], present only when such a water exists. These
    /// positions match the indices passed to GetOffsetToAnchor.
    /// </summary>
    [SerializeField]
    public  List<Vector2>              LeftVertexOffsets           = new List<Vector2>();

    /// <summary>
    /// Same layout as LeftVertexOffsets, taken from the last vertex of each ring relative to the
    /// edge ring's last vertex.
    /// </summary>
    [SerializeField]
    public  List<Vector2>              RightVertexOffsets          = new List<Vector2>();

    /// <summary>
    /// Control points in local space, in order along the surface; an island treats the list as a
    /// closed loop.
    /// </summary>
    [SerializeField]
    public  List<Point>                Points                      = new List<Point>();

    /// <summary>
    /// One entry per run of wet points; a water's own Points are the extra nodes placed between the
    /// run's two outer nodes.
    /// </summary>
    [SerializeField]
    public  List<Water>                Waters                      = new List<Water>();
    
    [SerializeField]
    public  Type                       SurfaceType                 = Type.Floor;
    
    [SerializeField]
    public  Ring                       PlaneRingType             = Ring.Shadow;
    
    /// <summary>
    /// When null, GetWaterCurve falls back to the default asset, but GenerateRing only inserts
    /// transition vertices when this field is set and its name is not "None".
    /// </summary>
    [SerializeField]
    public  WaterCurve                 WaterCurve;

    /// <summary>
    /// Fill depth for open surfaces: floors close their fill at y = -200, ceilings at y = +200.
    /// </summary>
    private const float                MAX_HEIGHT          = 200;

    /// <summary>
    /// Added to the z of edge-ring vertices whose point has HasAlternativeColors, for example 0
    /// becomes 0.5 on a normal surface and 14 becomes 14.5 on a plane.
    /// </summary>
    private const float                ALTERNATIVE_EDGE_OFFSET_Z = 0.5f;

    /// <summary>
    /// Divided by 25 to give the water line collider an edge radius of 0.2.
    /// </summary>
    private const float                WATER_EDGE_SIZE     = 5;

    private const string               SURFACE_LAYER_NAME  = "Ground";

    private const string               WATER_LAYER_NAME    = "Water";

    private const string               WATER_EDGE_LAYER_NAME   = "WaterEdge";

    /// <summary>
    /// Lets Awake and UpdateMesh fetch components only once; it is set before the mesh check, so it
    /// stays true even when Initialize destroys the object.
    /// </summary>
    private bool                       isInitialized;

    private MeshFilter                 meshFilter;

    private PolygonCollider2D          polygonCollider;

    public string Id
    {
        get
        {
            return id;
        }
    }

    /// <summary>
    /// Regenerates mesh, colliders, water children, layer, materials and z position from Points and
    /// Waters. The order matters: the four base rings are built first so their end vertices give
    /// the Left/RightVertexOffsets, the water rings then extend those lists, the chunk block either
    /// stores or applies them, and only then are strips, fills and colliders written from the
    /// possibly adjusted rings.
    /// </summary>
    public void UpdateMesh()
    {
        InitializeIfNeeded();
        InitializePointsIfNeeded();

        // Collect reference to the level chunk this surface resides in.
        LevelChunk levelChunk       = GetComponentInParent<LevelChunk>();
        // They stay -1 when there is no LevelChunk or this surface is not listed as an input or
        // output, which switches off every connection branch below.
        int inputSurfaceIndex       = -1;
        int outputSurfaceIndex      = -1;

        if (levelChunk != null)
        {
            // Anchors and connection slots are refreshed first, so the index and count checks
            // against SurfaceConnections below see current data.
            levelChunk.UpdateAnchors();
            levelChunk.AllocateSurfaceConnections();

            // The input index addresses slots in the left connection type and the output index
            // slots in the right one.
            inputSurfaceIndex  = levelChunk.InputSurfaces.IndexOf(this);
            outputSurfaceIndex = levelChunk.OutputSurfaces.IndexOf(this);
        }

        // Supplies the three AnimationCurves used for the flat and edge rings, the clay ring and
        // the vertical ring.
        WaterCurve waterCurve  = GetWaterCurve();
        Mesh mesh              = meshFilter.sharedMesh;
        // The shared mesh is emptied and reused rather than replaced, so every Generate call below
        // appends to it.
        mesh.Clear();
        // Four submeshes when any water exists, one otherwise; this has to match the length of the
        // material array UpdateMaterials builds.
        mesh.subMeshCount      = Waters.Count > 0 ? 4 : 1;

        // Generate the rings.
        List<Color> flatRingColors;
        List<Color> edgeRingColors;
        List<Color> clayRingColors;
        List<Color> verticalRingColors;

        // Both contraction arguments are zero, so each ring's distance from the points comes only
        // from the per-point ring offsets, and the first argument is the ring's z. With default
        // offsets on a floor drawn left to right the normal is (0, -1), so the flat ring (offset
        // -0.8) sits 0.8 above the points and the vertical ring (offset 2.5) sits 2.5 below.
        List<Vector3> flatRing      = GenerateRing(15f, 0, 0, waterCurve.EdgeWaterCurve, Ring.Flat, out flatRingColors);
        // Planes put the edge ring at z 14 instead of 0. With the default edge offset of 0 the
        // edge ring lies on the points themselves, because GetContractedPosition returns the raw
        // position for zero contraction.
        List<Vector3> edgeRing      = GenerateRing(IsPlane ? 14f : 0f, 0, 0, waterCurve.EdgeWaterCurve, Ring.Edge, out edgeRingColors);
        List<Vector3> clayRing      = GenerateRing(-0.1f, 0, 0, waterCurve.ClayWaterCurve, Ring.Clay, out clayRingColors);
        List<Vector3> verticalRing  = GenerateRing(SurfaceType == Type.Island ? -0.1f : -0.2f, 0, 0, waterCurve.GroundWaterCurve, Ring.Vertical, out verticalRingColors);

        // The edge ring's first vertex is the reference for all left offsets, so entry 1 is always
        // zero.
        Vector2 left  = edgeRing[0];
        LeftVertexOffsets.Clear();
        LeftVertexOffsets.Add((Vector2)flatRing[0] - left);
        LeftVertexOffsets.Add((Vector2)edgeRing[0] - left);
        LeftVertexOffsets.Add((Vector2)clayRing[0] - left);
        LeftVertexOffsets.Add((Vector2)verticalRing[0] - left);

        // For an island the last edge vertex is the repeated first one, so left and right share
        // the same reference.
        Vector2 right = edgeRing.GetLast();
        RightVertexOffsets.Clear();
        RightVertexOffsets.Add((Vector2)flatRing.GetLast() - right);
        RightVertexOffsets.Add((Vector2)edgeRing.GetLast() - right);
        RightVertexOffsets.Add((Vector2)clayRing.GetLast() - right);
        RightVertexOffsets.Add((Vector2)verticalRing.GetLast() - right);

        // Generate the water rings.
        var waterRingsByWater = new Dictionary<Water, List<List<Vector3>>>();
        Water waterAtLeft     = null;
        Water waterAtRight    = null;

        // For each water, builds its node line and six rings, records offsets at the outer ends,
        // and keeps the rings in waterRingsByWater for the connection and generation passes below.
        foreach (Water water in Waters)
        {
            // Get the surface point of the water.
            List<Point> surfacePointsOfWater = GetSurfacePointsOfWater(water);

            // Determine whether the water starts at the far left or far right.
            bool startsOnOuterEdge = surfacePointsOfWater[0] == Points[0];
            // Points are compared by reference, so this tests for the same Point object.
            bool endsOnOuterEdge   = surfacePointsOfWater.GetLast() == Points.GetLast();

            // Take the water offset from the connection anchors when the water reaches the outer edge.
            if (levelChunk != null && !levelChunk.IsApplyingToLeftConnection && levelChunk.ConnectionTypeLeft != null && inputSurfaceIndex >= 0 && levelChunk.ConnectionTypeLeft.SurfaceConnections.Count > inputSurfaceIndex && startsOnOuterEdge)
            {
                // When the chunk reads its left connection, the start offset becomes stored offset
                // 5 (water vertex ring) minus stored offset 1 (edge ring), placing the first water
                // node where the stored water ring sits relative to the edge ring.
                LevelChunkConnectionType.SurfaceConnection surfaceConnection = levelChunk.ConnectionTypeLeft.SurfaceConnections[inputSurfaceIndex];

                surfacePointsOfWater[0].WaterOffset = surfaceConnection.GetOffsetToAnchor(5) - surfaceConnection.GetOffsetToAnchor(1);
            }

            if (levelChunk != null && !levelChunk.IsApplyingToRightConnection && levelChunk.ConnectionTypeRight != null && outputSurfaceIndex >= 0 && levelChunk.ConnectionTypeRight.SurfaceConnections.Count > outputSurfaceIndex && endsOnOuterEdge)
            {
                LevelChunkConnectionType.SurfaceConnection surfaceConnection = levelChunk.ConnectionTypeRight.SurfaceConnections[outputSurfaceIndex];

                surfacePointsOfWater.GetLast().WaterOffset = surfaceConnection.GetOffsetToAnchor(5) - surfaceConnection.GetOffsetToAnchor(1);
            }

            // A null neighbour on either side means the wet run reaches that end of the surface.
            Point pointPreviousToStart = Points.GetNext(surfacePointsOfWater[0], -1, IsLooping());
            Point pointAfterEnd        = Points.GetNext(surfacePointsOfWater.GetLast(), +1, IsLooping());

            // The node line gets one outer node per end, with the water's own Points in between.
            var waterNodes = new List<Vector2>();

            if (pointPreviousToStart == null)
            {
                // Put a node at the outer point, moved by its water offset.
                waterNodes.Add(new Vector3(surfacePointsOfWater[0].Position.x, surfacePointsOfWater[0].Position.y) + (Vector3)surfacePointsOfWater[0].WaterOffset);
            }
            else
            {
                // Contract position of outer point in a bit to avoid overlapping the connection anchor points.
                waterNodes.Add(GetContractedPosition(Points.IndexOf(pointPreviousToStart), 0.2f));
            }

            waterNodes.AddRange(water.Points);

            if (pointAfterEnd == null)
            {
                // Put a node at the outer point, moved by its water offset.
                waterNodes.Add(new Vector3(surfacePointsOfWater.GetLast().Position.x, surfacePointsOfWater.GetLast().Position.y) + (Vector3)surfacePointsOfWater.GetLast().WaterOffset);
            }
            else
            {
                // Contract position of outer point in a bit to avoid overlapping the connection anchor points.
                waterNodes.Add(GetContractedPosition(Points.IndexOf(pointAfterEnd), 0.2f));
            }

            // All six rings come from the same nodes, so they have equal length. The first number
            // is the ring's z and the second its contraction along the node line, which
            // GenerateWaterRing negates for ceilings and islands.
            List<Vector3> waterTopMostRing = GenerateWaterRing(waterNodes, 15f,   -0.5f, startsOnOuterEdge, endsOnOuterEdge);
            List<Vector3> waterVertexRing  = GenerateWaterRing(waterNodes, 0.15f, 0.1f,  startsOnOuterEdge, endsOnOuterEdge);
            List<Vector3> waterFlatRing    = GenerateWaterRing(waterNodes, 0.15f, 2.55f, startsOnOuterEdge, endsOnOuterEdge);
            List<Vector3> waterEdgeRing    = GenerateWaterRing(waterNodes, 0.2f,  0.15f, startsOnOuterEdge, endsOnOuterEdge);
            List<Vector3> waterClayRing    = GenerateWaterRing(waterNodes, 0.1f,  -2.4f, startsOnOuterEdge, endsOnOuterEdge);
            List<Vector3> waterVertRing    = GenerateWaterRing(waterNodes, 0.1f,  2.6f,  startsOnOuterEdge, endsOnOuterEdge);

            // Only a water whose run begins at the first point adds entries 4 to 9 to the left
            // offsets; the block below applies the same rule on the right.
            if (Points[0] == surfacePointsOfWater[0])
            {
                waterAtLeft = water;
                LeftVertexOffsets.Add((Vector2)waterTopMostRing[0] - left);
                LeftVertexOffsets.Add((Vector2)waterVertexRing[0]  - left);
                LeftVertexOffsets.Add((Vector2)waterFlatRing[0]    - left);
                LeftVertexOffsets.Add((Vector2)waterEdgeRing[0]    - left);
                LeftVertexOffsets.Add((Vector2)waterClayRing[0]    - left);
                LeftVertexOffsets.Add((Vector2)waterVertRing[0]    - left);
            }

            if (Points.GetLast() == surfacePointsOfWater.GetLast())
            {
                waterAtRight = water;
                RightVertexOffsets.Add((Vector2)waterTopMostRing.GetLast() - right);
                RightVertexOffsets.Add((Vector2)waterVertexRing.GetLast()  - right);
                RightVertexOffsets.Add((Vector2)waterFlatRing.GetLast()    - right);
                RightVertexOffsets.Add((Vector2)waterEdgeRing.GetLast()    - right);
                RightVertexOffsets.Add((Vector2)waterClayRing.GetLast()    - right);
                RightVertexOffsets.Add((Vector2)waterVertRing.GetLast()    - right);
            }

            // Stored in the order topmost, vertex, flat, edge, clay, vert; later code reads them
            // back by these indices 0 to 5.
            waterRingsByWater.Add(water, new List<List<Vector3>> { waterTopMostRing, waterVertexRing, waterFlatRing, waterEdgeRing, waterClayRing, waterVertRing });
        }

        // Update connection type offsets.
        if (levelChunk != null)
        {
            LevelChunkConnectionType levelConnectionTypeLeft  = levelChunk.ConnectionTypeLeft;
            LevelChunkConnectionType levelConnectionTypeRight = levelChunk.ConnectionTypeRight;

            // Writing direction: this surface's right ends become the stored connection data.
            // localAnchor plus each offset equals the ring vertex minus the anchor in local space,
            // so a vertex at (10, -2.5) with the anchor at (10, 0) is stored as (0, -2.5).
            if (levelChunk.IsApplyingToRightConnection && outputSurfaceIndex >= 0)
            {
                LevelChunkConnectionType.SurfaceConnection surfaceConnection = levelConnectionTypeRight.SurfaceConnections[outputSurfaceIndex];
                surfaceConnection.RingPointOffsetsToAnchor.Clear();

                Vector2 localAnchor = right - (Vector2)transform.InverseTransformPoint(levelChunk.AnchorRight);

                foreach (Vector2 rightVertexOffset in RightVertexOffsets)
                {
                    surfaceConnection.RingPointOffsetsToAnchor.Add(localAnchor + rightVertexOffset);
                }

                // Keep the shared connection type in sync.
                if (levelConnectionTypeLeft == levelConnectionTypeRight)
                {
                    levelConnectionTypeLeft.SurfaceConnections[outputSurfaceIndex].RingPointOffsetsToAnchor = new List<Vector2>(surfaceConnection.RingPointOffsetsToAnchor);
                }
            }

            // Mirror of the right-hand writing case for the left end, using LeftVertexOffsets and
            // the left anchor.
            if (levelChunk.IsApplyingToLeftConnection && inputSurfaceIndex >= 0)
            {
                LevelChunkConnectionType.SurfaceConnection surfaceConnection = levelConnectionTypeLeft.SurfaceConnections[inputSurfaceIndex];
                surfaceConnection.RingPointOffsetsToAnchor.Clear();

                Vector2 localAnchor = left - (Vector2)transform.InverseTransformPoint(levelChunk.AnchorLeft);

                foreach (Vector2 leftVertexOffset in LeftVertexOffsets)
                {
                    surfaceConnection.RingPointOffsetsToAnchor.Add(localAnchor + leftVertexOffset);
                }

                // Keep the shared connection type in sync.
                if (levelConnectionTypeRight == levelConnectionTypeLeft)
                {
                    levelConnectionTypeRight.SurfaceConnections[inputSurfaceIndex].RingPointOffsetsToAnchor = new List<Vector2>(surfaceConnection.RingPointOffsetsToAnchor);
                }
            }
            
            // Reading direction: when the chunk is not writing its right connection, the last
            // vertex of each ring is moved to the anchor plus the stored offset, keeping the
            // ring's own z.
            if (!levelChunk.IsApplyingToRightConnection && outputSurfaceIndex >= 0 && levelChunk.ConnectionTypeRight != null && levelChunk.ConnectionTypeRight.SurfaceConnections.Count > outputSurfaceIndex)
            {
                LevelChunkConnectionType.SurfaceConnection surfaceConnection = levelChunk.ConnectionTypeRight.SurfaceConnections[outputSurfaceIndex];

                // Here localAnchor is the anchor itself in local space, unlike the writing
                // branches, which subtract it from the ring end.
                Vector2 localAnchor = transform.InverseTransformPoint(levelChunk.AnchorRight);
                // The last control point is moved onto the stored edge-ring offset only when
                // outputSurfaceIndex is above zero; at index 0 only the ring vertices move.
                if (outputSurfaceIndex > 0)
                {
                    Points.GetLast().Position = localAnchor + surfaceConnection.GetOffsetToAnchor(1);
                }

                // Offset indices 0 to 3 address the base rings and 4 to 9 the water rings, in the
                // same order used to build the vertex offset lists.
                Action<List<Vector3>, int> update = delegate (List<Vector3> ring, int offsetIndex)
                {
                    ring[ring.Count - 1] = ((Vector3)(localAnchor + surfaceConnection.GetOffsetToAnchor(offsetIndex))).SetZ(ring.GetLast().z);
                };

                update(flatRing,      0);
                update(edgeRing,      1);
                update(clayRing,      2);
                update(verticalRing,  3);

                // Water ring ends are snapped only when a water reaches this end of the surface.
                if (waterAtRight != null)
                {
                    List<Vector3> waterTopMostRing = waterRingsByWater[waterAtRight][0];
                    List<Vector3> waterVertexRing  = waterRingsByWater[waterAtRight][1];
                    List<Vector3> waterFlatRing    = waterRingsByWater[waterAtRight][2];
                    List<Vector3> waterEdgeRing    = waterRingsByWater[waterAtRight][3];
                    List<Vector3> waterClayRing    = waterRingsByWater[waterAtRight][4];
                    List<Vector3> waterVertRing    = waterRingsByWater[waterAtRight][5];

                    update(waterTopMostRing, 4);
                    update(waterVertexRing,  5);
                    update(waterFlatRing,    6);
                    update(waterEdgeRing,    7);
                    update(waterClayRing,    8);
                    update(waterVertRing,    9);
                }
            }

            // Mirror of the right-hand reading case, moving the first vertex of each ring and, for
            // an input index above zero, Points[0].
            if (!levelChunk.IsApplyingToLeftConnection && inputSurfaceIndex >= 0 && levelChunk.ConnectionTypeLeft != null && levelChunk.ConnectionTypeLeft.SurfaceConnections.Count > inputSurfaceIndex)
            {
                LevelChunkConnectionType.SurfaceConnection surfaceConnection = levelChunk.ConnectionTypeLeft.SurfaceConnections[inputSurfaceIndex];

                Vector2 localAnchor = transform.InverseTransformPoint(levelChunk.AnchorLeft);
                if (inputSurfaceIndex > 0)
                {
                    Points[0].Position = localAnchor + surfaceConnection.GetOffsetToAnchor(1);
                }

                Action<List<Vector3>, int> update = delegate (List<Vector3> ring, int offsetIndex)
                {
                    ring[0] = ((Vector3)(localAnchor + surfaceConnection.GetOffsetToAnchor(offsetIndex))).SetZ(ring[0].z);
                };

                update(flatRing,      0);
                update(edgeRing,      1);
                update(clayRing,      2);
                update(verticalRing,  3);

                if (waterAtLeft != null)
                {
                    List<Vector3> waterTopMostRing = waterRingsByWater[waterAtLeft][0];
                    List<Vector3> waterVertexRing  = waterRingsByWater[waterAtLeft][1];
                    List<Vector3> waterFlatRing    = waterRingsByWater[waterAtLeft][2];
                    List<Vector3> waterEdgeRing    = waterRingsByWater[waterAtLeft][3];
                    List<Vector3> waterClayRing    = waterRingsByWater[waterAtLeft][4];
                    List<Vector3> waterVertRing    = waterRingsByWater[waterAtLeft][5];

                    update(waterTopMostRing, 4);
                    update(waterVertexRing,  5);
                    update(waterFlatRing,    6);
                    update(waterEdgeRing,    7);
                    update(waterClayRing,    8);
                    update(waterVertRing,    9);
                }
            }
                       
            // Runs whenever a chunk exists, after any of the writes or reads above.
            levelChunk.SetConnectionTypesDirty();
        }

        // Destroy waters.
        GameObject waterGO = gameObject.FindChildByName("Waters");
        // DestroyImmediate removes the old child at once, also in edit mode, so the new "Waters"
        // child is the only one FindChildByName can find on the next rebuild.
        if (waterGO != null)
        {
            DestroyImmediate(waterGO);
        }

        // Make new waters.
        waterGO = new GameObject("Waters");
        // Parented without keeping world position and placed at the surface origin, so the
        // local-space ring coordinates used below line up with the mesh.
        waterGO.transform.SetParent(transform, false);
        waterGO.transform.localPosition = Vector3.zero;

        // Generate waters.
        foreach (Water water in Waters)
        {
            // The rings come back in the order they were stored in waterRingsByWater.
            List<Vector3> topMostRing     = waterRingsByWater[water][0];
            List<Vector3> vertexRing      = waterRingsByWater[water][1];
            List<Vector3> waterFlatRing   = waterRingsByWater[water][2];
            List<Vector3> waterEdgeRing   = waterRingsByWater[water][3];
            List<Vector3> waterClayRing   = waterRingsByWater[water][4];
            List<Vector3> vertRing        = waterRingsByWater[water][5];

            // A water that begins inside the surface, rather than at Points[0], passes 0 for its
            // start; one that ends before the last point passes 0 for its end; otherwise each
            // passes 1.
            float transparentAlpha    = ContainsStartOfWater(water) ? 0f : 1f;
            float transparentOmega    = ContainsEndOfWater(water) ? 0f : 1f;

            // Three strips per water: topmost to vertex, vertex to flat, and clay to vert; the
            // water edge ring is used below as the top of the under-water fill.
            MeshGenerationHelper.GenerateStrip(ref mesh, topMostRing,   vertexRing,                 GetVertexColor(Ring.Flat), ShouldFlipMeshFaces(), 2,                  true,               1f, 0f, transparentAlpha, 1f, transparentOmega);
            MeshGenerationHelper.GenerateStrip(ref mesh, vertexRing,    waterFlatRing,              GetVertexColor(Ring.Flat), ShouldFlipMeshFaces(), 2,                  true,               0f, 0f, 0f, 0f, 0f);
            MeshGenerationHelper.GenerateStrip(ref mesh, waterClayRing, vertRing,                   GetVertexColor(Ring.Edge), ShouldFlipMeshFaces(), 1,                  true,               1f, 0f, transparentAlpha, 1f, transparentOmega);

            // Build the ring of points below the water.
            var waterPointRing = new List<Vector3>();
            // Builds the outline under the water from right to left: an end node, the wet points
            // pushed one unit along their normals, then a start node. Appended after the
            // left-to-right edge ring, it closes the loop.
            List<Point> surfacePointsOfWater = GetSurfacePointsOfWater(water);

            Point pointPreviousToStart = Points.GetNext(surfacePointsOfWater[0], -1, IsLooping());
            Point pointAfterEnd        = Points.GetNext(surfacePointsOfWater.GetLast(), +1, IsLooping());

            if (pointAfterEnd != null)
            {
                // For an interior end, the node is where the line through the next dry point along
                // this normal meets the line through the last wet point along its incoming
                // direction.
                Vector2 directionIn, directionOut, normal = GetPointNormal(Points.IndexOf(surfacePointsOfWater.GetLast()), out directionIn, out directionOut);

                Vector2 a = directionIn;
                Vector2 c = surfacePointsOfWater.GetLast().Position;

                Vector2 e = pointAfterEnd.Position;

                Vector2 intersection  = MathHelper.GetLineIntersection(e, e + normal, c, c + a);
                // On an open surface that intersection can land past the last point's x. It is
                // then replaced by the point where the vertical line through the last point meets
                // the line from the last wet point's one-unit contracted position toward the old
                // intersection.
                if (intersection.x > Points.GetLast().Position.x && !IsLooping())
                {
                    // The water lines are going outside of the terrain! Project from outside terrain until the end.
                    Vector2 contractedPosition = GetContractedPosition(Points.IndexOf(surfacePointsOfWater.GetLast()), 1, 0);
                    intersection = MathHelper.GetLineIntersection(Points.GetLast().Position, Points.GetLast().Position + Vector2.down, contractedPosition, contractedPosition + (intersection - contractedPosition));
                }
                waterPointRing.Add(intersection);
            }
            else
            {
                // At an open end the node is simply one unit straight below the outer point.
                waterPointRing.Add(surfacePointsOfWater.GetLast().Position + Vector2.down);
            }

            // Open ends skip their outer point because the node below it already stands in for it;
            // five wet points ending at the last point start this loop at index 3.
            int beginIndex = pointAfterEnd == null ? surfacePointsOfWater.Count - 2 : surfacePointsOfWater.Count - 1;
            int endIndex   = pointPreviousToStart == null ? 1 : 0;

            for (int p = beginIndex; p >= endIndex; p--)
            {
                waterPointRing.Add(GetContractedPosition(Points.IndexOf(surfacePointsOfWater[p]), 1));
            }

            if (pointPreviousToStart != null)
            {
                Vector2 directionIn, directionOut, normal = GetPointNormal(Points.IndexOf(surfacePointsOfWater[0]), out directionIn, out directionOut);

                Vector2 b = pointPreviousToStart.Position;
                Vector2 c = pointPreviousToStart.Position + normal;

                Vector2 d = directionOut;
                Vector2 e = surfacePointsOfWater[0].Position;

                Vector2 intersection  = MathHelper.GetLineIntersection(b, c, e, e + d);
                // Mirror of the right-hand guard: an intersection left of Points[0] is projected
                // onto the vertical line through Points[0].
                if (intersection.x < Points[0].Position.x && !IsLooping())
                {
                    // The water lines are going outside of the terrain! Project from outside terrain until the end.
                    Vector2 contractedPosition = GetContractedPosition(Points.IndexOf(surfacePointsOfWater[0]), 1, 0);
                    intersection = MathHelper.GetLineIntersection(Points[0].Position, Points[0].Position + Vector2.down, contractedPosition, contractedPosition + (contractedPosition - intersection));
                }

                waterPointRing.Add(intersection);
            }
            else
            {
                waterPointRing.Add(surfacePointsOfWater[0].Position + Vector2.down);
            }

            // Set depth of water point lines.
            for (int w = 0; w < waterPointRing.Count; w++)
            {
                // All under-water nodes share z 0.2.
                waterPointRing[w] = new Vector3(waterPointRing[w].x, waterPointRing[w].y, 0.2f);
            }

            // Replace edge ring below with the ring going up towards the water edge ring.
            var collisionEdgePoints = new List<Vector3>();
            // The edge ring runs left to right and the point ring right to left, so together they
            // form one closed outline; ceilings and islands reverse it, as the main fill does
            // below.
            collisionEdgePoints.AddRange(waterEdgeRing);
            collisionEdgePoints.AddRange(waterPointRing);

            if (ShouldFlipMeshFaces())
            {
                collisionEdgePoints.Reverse();
            }

            MeshGenerationHelper.GenerateFillMesh(ref mesh, collisionEdgePoints, GetVertexColor(Ring.Vertical), 3, true);

            // Build collider for water.
            var waterGameObject = new GameObject("Water: " + water.Id, typeof(PolygonCollider2D));
            waterGameObject.transform.SetParent(waterGO.transform, false);
            waterGameObject.transform.localPosition = Vector3.zero;

            var waterCollider    = waterGameObject.GetComponent<PolygonCollider2D>();
            var waterColliderPoints = new List<Vector2>();

            // topMostRing and waterEdgeRing were built from the same nodes, so this copies every
            // edge ring point.
            for (int i = 0; i < topMostRing.Count; i++)
            {
                waterColliderPoints.Add(waterEdgeRing[i]);
            }

            waterPointRing.ForEach(x => waterColliderPoints.Add(x));
            waterCollider.points      = waterColliderPoints.ToArray();
            // The water body is a trigger on the "Water" layer, while the line collider on
            // "WaterEdge" follows the topmost ring.
            waterCollider.isTrigger   = true;
            waterGameObject.layer     = LayerMask.NameToLayer(WATER_LAYER_NAME);

            var waterEdgeGameObject   = new GameObject("Water Line: " + water.Id, typeof(EdgeCollider2D));
            waterEdgeGameObject.transform.SetParent(waterGO.transform, false);
            waterEdgeGameObject.transform.localPosition = Vector3.zero;

            var waterEdgeCollider          = waterEdgeGameObject.GetComponent<EdgeCollider2D>();
            var waterEdgeColliderPoints    = new List<Vector2>();

            topMostRing.ForEach(x => waterEdgeColliderPoints.Add(x));
            waterEdgeCollider.points       = waterEdgeColliderPoints.ToArray();

            waterEdgeCollider.edgeRadius   = WATER_EDGE_SIZE / 25;
            waterEdgeGameObject.layer      = LayerMask.NameToLayer(WATER_EDGE_LAYER_NAME);
        }

        // Generate strips.
        if (!IsPlane)
        {
            // Planes skip these strips. The 0.9, 0.7 and 0.5 values match the plane UV heights
            // chosen below for Flat, Edge and Clay.
            MeshGenerationHelper.GenerateStrip(ref mesh, flatRing,     edgeRing,      flatRingColors,     ShouldFlipMeshFaces(), 0, true, 0.9f, 0.9f, 1f, 0, 1, false);
            MeshGenerationHelper.GenerateStrip(ref mesh, edgeRing,     clayRing,      edgeRingColors,     ShouldFlipMeshFaces(), 0, true, 0.7f, 0.7f, 1f, 0, 1, false);
            MeshGenerationHelper.GenerateStrip(ref mesh, clayRing,     verticalRing,  clayRingColors,     ShouldFlipMeshFaces(), 0, true, 0.5f, 0.5f, 1f, 0, 1, false);
        }

        // Generate fill mesh.
        var collisionPoints = new List<Vector3>((IsPlane ? edgeRing: verticalRing));

        // Copies of the ring's end vertices; only y changes below, so the closing edges drop
        // straight down or up from the ring ends.
        Vector3 closeIter  = collisionPoints[0];
        Vector3 farIter    = collisionPoints.GetLast();

        // For example, a floor whose vertical ring runs from (-5, -2.5) to (5, -2.5) gains (5,
        // -200) and then (-5, -200), closing the polygon. Islands add nothing, since their ring
        // already ends on its repeated first vertex.
        switch (SurfaceType)
        {
            case Type.Floor:
                closeIter.y = -MAX_HEIGHT;
                farIter.y   = -MAX_HEIGHT;
                break;

            case Type.Ceiling:
                closeIter.y = MAX_HEIGHT;
                farIter.y   = MAX_HEIGHT;
                break;
        }

        if (SurfaceType != Type.Island)
        {
            collisionPoints.Add(farIter);
            collisionPoints.Add(closeIter);
        }

        // Ceilings and islands reverse the outline, the same cases in which the strips receive the
        // flip flag.
        if (ShouldFlipMeshFaces())
        {
            collisionPoints.Reverse();
        }

        Color filledMeshColor = GetVertexColor(Ring.Vertical);

        if (IsPlane)
        {
            filledMeshColor   = GetVertexColor(PlaneRingType);
        }

        // The default y of 0.3 is the Vertical band; planes pick the band for their ring type,
        // from 0.9 for Flat down to 0.1 for Shadow.
        Vector2 planeVertexUV = new Vector2(0, 0.3f);

        if (IsPlane)
        {
            switch (PlaneRingType)
            {
                case Ring.Flat:
                    planeVertexUV.y = 0.9f;
                    break;

                case Ring.Edge:
                    planeVertexUV.y = 0.7f;
                    break;

                case Ring.Clay:
                    planeVertexUV.y = 0.5f;
                    break;

                case Ring.Vertical:
                    planeVertexUV.y = 0.3f;
                    break;

                case Ring.Shadow:
                    planeVertexUV.y = 0.1f;
                    break;
            }
        }
        

        MeshGenerationHelper.GenerateFillMesh(ref mesh, collisionPoints, filledMeshColor, 0, true, planeVertexUV);

        // Apply collider.
        if (IsPlane)
        {
            // A plane's collider gets a one-element array, which leaves it a single default point.
            polygonCollider.points = new Vector2[1];
        }
        else
        {
            // The non-plane collider follows the edge ring, not the vertical ring used by the
            // fill, plus the same two closing points for floors and ceilings.
            var waterColliderPoints = new List<Vector2>();
            
            for (int i = 0; i < edgeRing.Count; i++)
            {
                waterColliderPoints.Add(edgeRing[i]);
            }

            if (SurfaceType != Type.Island)
            {
                waterColliderPoints.Add(farIter);
                waterColliderPoints.Add(closeIter);
            }

            polygonCollider.points = waterColliderPoints.ToArray();
        }

        // Apply layer.
        gameObject.layer = LayerMask.NameToLayer(SURFACE_LAYER_NAME);

        // Apply materials.
        UpdateMaterials();

        if (IsPlane)
        {
            // Planes move to z -15 for Shadow and -14.99 for other ring types; all other surfaces
            // sit at z 0.
            float zOffset = PlaneRingType == Ring.Shadow ? -15f : -14.99f;
            transform.position = transform.position.SetZ(zOffset);
        }
        else
        {
            transform.position = transform.position.SetZ(0f);
        }
    }
    
    /// <summary>
    /// Returns the unit normal at a point by averaging its in and out directions and turning the
    /// result a quarter turn: Cross(d, forward) maps (x, y) to (y, -x), so a surface running right
    /// gives (0, -1). At water boundaries the direction toward the neighbour with different wetness
    /// is replaced, so the normal follows its own wet or dry run. directionIn and directionOut come
    /// back normalized.
    /// </summary>
    public Vector2 GetPointNormal(int pointIndex, out Vector2 directionIn, out Vector2 directionOut)
    {
        directionIn     = Vector3.right;
        directionOut    = Vector3.right;

        Point point     = Points[pointIndex];
        Point last      = Points.GetNext(point, -1, IsLooping());
        Point next      = Points.GetNext(point, +1, IsLooping());

        if (last != null)
        {
            // The default right direction survives only when a point has no neighbours at all.
            directionIn = (point.Position - last.Position);
        }

        if (next != null)
        {
            directionOut = (next.Position - point.Position);
        }

        // An end with one neighbour uses that single segment's direction for both sides.
        if (last == null)
        {
            directionIn = directionOut;
        }
            
        if (next == null)
        {
            directionOut = directionIn;
        }

        // A wetness change on the previous side makes both directions follow the outgoing segment;
        // the next block mirrors this for the following side.
        if (last != null)
        {
            // If current has water, and last node doesn't have water, use direction only out.
            if (point.HasWater && !last.HasWater)
            {
                directionIn = directionOut;
            }
                
            // If current doesn't have water, and last node has water, use direction only out.
            if (!point.HasWater && last.HasWater)
            {
                directionIn = directionOut;
            }
        }

        if (next != null)
        {
            // If current has water, and next node doesn't have water, use direction only in.
            if (point.HasWater && !next.HasWater)
            {
                directionOut = directionIn;
            }

            // If current doesn't have water, and next node has water, use direction only in.
            if (!point.HasWater && next.HasWater)
            {
                directionOut = directionIn;
            }
        }

        // A point whose two neighbours both differ from it in wetness uses the chord from previous
        // to next. Neighbours at (0, 0) and (2, 2) give direction (1, 1) and normal (0.707,
        // -0.707).
        if (last != null && next != null)
        {
            if (!last.HasWater && !next.HasWater && point.HasWater)
            {
                directionIn = directionOut = next.Position - last.Position;
            }

            if (last.HasWater && next.HasWater && !point.HasWater)
            {
                directionIn = directionOut = next.Position - last.Position;
            }
        }

        directionIn.Normalize();
        directionOut.Normalize();
        
        // Average of two unit vectors; opposite directions cancel to zero, and the normalized
        // result is then zero.
        Vector2 avgDirection = 0.5f * (directionIn + directionOut);       
        return Vector3.Cross(avgDirection, Vector3.forward).normalized;
    }

    /// <summary>
    /// Moves a point along its normal by a mitred length, so the moved point keeps distance
    /// `contraction` from the incoming segment, then slides it along the surface by
    /// perpendicularContraction. Zero contraction returns the raw position and ignores the
    /// perpendicular part.
    /// </summary>
    public Vector2 GetContractedPosition(int pointIndex, float contraction, float perpendicularContraction = 0)
    {
        if (contraction == 0)
        {
            return Points[pointIndex].Position;
        }

        Vector2 inNormal;
        Vector2 outNormal;
        Vector2 normal  = GetPointNormal(pointIndex, out inNormal, out outNormal);

        Vector2 offset;
        // right is the normal of the incoming segment alone, and dividing by the cosine of its
        // angle to the averaged normal lengthens the step at corners. With incoming (1, 0) and
        // outgoing (0, -1) the normal is (-0.707, -0.707), 45 degrees from (0, -1), so contraction
        // 1 yields (-1, -1), one unit from both segments.
        Vector2 right   = Vector3.Cross(inNormal, Vector3.forward).normalized;
        float angle     = Vector2.Angle(normal, right) * Mathf.Deg2Rad;
        offset          = contraction / Mathf.Cos(angle) * normal;
        // Cross(forward, normal) maps (x, y) to (-y, x); for normal (0, -1) that is (1, 0), along
        // the surface.
        offset         += (Vector2)Vector3.Cross(Vector3.forward, normal) * perpendicularContraction;

        // Ceilings and islands negate the whole offset, so positive ring offsets push to the other
        // side of the line.
        if (SurfaceType == Type.Ceiling || SurfaceType == Type.Island)
        {
            offset *= -1;
        }

        return Points[pointIndex].Position + offset;
    }

    /// <summary>
    /// Returns the first water with the given id, or null; UpdateWaters relies on the null result
    /// for ids with no water.
    /// </summary>
    public Water GetWater(string id)
    {
        return Waters.Find(x => x.Id == id);
    }
    
    /// <summary>
    /// Walks the points once and assigns each contiguous run of wet points to one Water. A run with
    /// no valid id gets a new Water, a run whose points carry different ids is merged into the
    /// first, and an id that reappears after a dry gap is split off into a new Water. On an island
    /// Points[0] is visited again at i == Count, so a run crossing the wrap joins up. Finally dry
    /// points lose their id, and waters that no point refers to are removed.
    /// </summary>
    public void UpdateWaters()
    {
        Water previousWater    = null;
        bool stoppedButContinue = false;
        bool performLogs        = false;

        for (int i = 0; i <= Points.Count; i++)
        {
            // i % Count only wraps on the extra island pass.
            Point point = Points[i % Points.Count];

            if (i == Points.Count && !IsLooping())
            {
                break;
            }

            // This local print hides the MonoBehaviour method inside the loop; messages appear
            // only when performLogs is true.
            Action<string> print = delegate (string message)
            {
                if (performLogs)
                {
                    Debug.Log("Points[" + i + "]: " + message);
                }
            };

            // Creates a Water, gives its id to the current point and makes it the run's water.
            Action createNew = delegate
            {
                var water = new Water { Id = GenerateGUID() };
                Waters.Add(water);

                point.WaterId = water.Id;
                previousWater = water;
            };

            if (point.HasWater)
            {
                Water waterAtPoint = GetWater(point.WaterId);

                if (previousWater != null)
                {
                    // First wet point after a dry gap: the previous water is kept only when the
                    // ids differ, because a matching id would join two separate runs.
                    if (stoppedButContinue)
                    {
                        stoppedButContinue = false;

                        if (waterAtPoint == null)
                        {
                            print("Point has water but no water is assigned. Create and wait for potential merge with right!");
                            createNew();
                        }
                        else if (previousWater.Id != waterAtPoint.Id)
                        {
                            print("Water has stopped and waters do not match. This is good.");
                            previousWater = waterAtPoint;
                        }
                        else
                        {
                            print("Water has stopped but waters match. Split!");

                            // Split: the previous water keeps its nodes with x up to this point's
                            // x and the new water takes the rest. With nodes at x 2 and 8 and this
                            // point at x 5, node 2 stays and node 8 moves.
                            var newWater = new Water
                            {
                                Id       = GenerateGUID(),
                                Points   = previousWater.Points.FindAll(x => x.x > point.Position.x)
                            };

                            previousWater.Points.RemoveAll(x => x.x > point.Position.x);

                            Waters.Add(newWater);

                            // Every point from index i onward that still carries the old id is
                            // moved to the new water.
                            foreach (Point p in Points)
                            {
                                int currentIndex = Points.IndexOf(p);
                                if (currentIndex < i)
                                {
                                    continue;
                                }

                                if (p.WaterId != previousWater.Id)
                                {
                                    continue;
                                }

                                p.WaterId = newWater.Id;
                            }

                            previousWater = newWater;
                        }
                    }
                    else if (waterAtPoint == null)
                    {
                        print("Water is connected but current water can't be found. Make use of same water.");

                        // A wet point inside a run whose id matches no water adopts the run's
                        // water.
                        point.WaterId = previousWater.Id;
                    }
                    else if (previousWater.Id != waterAtPoint.Id)
                    {
                        print("Water is connected but not the same. Merge!");

                        // Copy points from current to last.
                        Water otherWater = GetWater(point.WaterId);
                        // Merge: the other water's nodes are appended and every point with its id
                        // is repointed; the emptied Water stays in Waters until the cleanup at the
                        // end removes it.
                        previousWater.Points.AddRange(otherWater.Points);

                        // Set all other points to the original water.
                        Points.FindAll(x => x.WaterId == otherWater.Id).ForEach(x => x.WaterId = previousWater.Id);
                    }
                    else
                    {
                        print("Water is connected and same Id. This is good.");
                    }
                }
                else if (waterAtPoint == null)
                {
                    print("There is no previous water or current water. Create!");
                    createNew();
                }
                else
                {
                    print("There is no previous water but there is current water. Previous is now the current.");
                    previousWater = waterAtPoint;
                }
            }
            else if (previousWater != null)
            {
                // Only the dry-after-wet case sets the flag, and previousWater is kept so the next
                // wet point can compare ids.
                print("No water, but there has been water. Marking that water stopped.");
                stoppedButContinue = true;
            }
            else
            {
                print("No water and there has never been water.");
            }
        }

        // Clean points not containing water.
        Points.FindAll(x => !x.HasWater).ForEach(x => x.WaterId = null);
        
        // Clean up lost waters.
        Waters.RemoveAll(water => Points.Find(point => point.WaterId == water.Id) == null);
    }
    
    /// <summary>
    /// Material slot 0 is the surface; slots 1 to 3 hold the waves, flat and vertical water
    /// materials when any water exists, matching the submesh count UpdateMesh sets.
    /// </summary>
    public void UpdateMaterials()
    {
        // Update materials.
        Theme          theme   = GetLevelTheme();
        var            sharedMaterials    = new Material[Waters.Count > 0 ? 4:1];

        sharedMaterials[0]   = theme.ThemeGroup.SurfaceMaterial;
        if (Waters.Count > 0)
        {
            sharedMaterials[1]   = theme.ThemeGroup.WaterWavesMaterial;
            sharedMaterials[2]   = theme.ThemeGroup.WaterFlatMaterial;
            sharedMaterials[3]   = theme.ThemeGroup.WaterVertMaterial;
        }
        
        GetComponent<MeshRenderer>().sharedMaterials  = sharedMaterials;
    }

    /// <summary>
    /// Assigns a new id and reruns Initialize whether or not isInitialized is already set.
    /// </summary>
    public void RegenerateId()
    {
        id            = GenerateGUID();
        meshFilter    = GetComponent<MeshFilter>();
        meshFilter.sharedMesh = null;

        Initialize();
    }

    /// <summary>
    /// Flags points whose normal has positive y. On a floor drawn left to right that means
    /// stretches running right to left, since direction (-1, 0) gives normal (0, 1).
    /// </summary>
    public void AutomateShadows()
    {
        for (int i = 0; i < Points.Count; i++)
        {
            Vector2 v1, v2;
            Vector2 n = GetPointNormal(i, out v1, out v2);

            Points[i].HasAlternativeColors = n.y > 0;
        }
    }

    /// <summary>
    /// A thin cliff is a point where the horizontal sign of the incoming and outgoing directions
    /// differs, meaning the surface turns back on itself.
    /// </summary>
    public void AutomateThinCliffs()
    {
        for (int i = 0; i < Points.Count; i++)
        {
            Vector2 v1, v2;
            GetPointNormal(i, out v1, out v2);

            // Uses the directions returned by GetPointNormal. Where one side was copied over the
            // other at a water boundary, the two match and no cliff is reported.
            bool inwards = Vector2.Dot(v1, Vector2.right) > 0;
            bool outwards = Vector2.Dot(v2, Vector2.right) > 0;

            bool isThinCliff = inwards != outwards;
            if (!isThinCliff)
            {
                continue;
            }
            
            Point point = Points[i];
            point.SetRingOffset(Ring.Flat, 0, 0);
            point.SetRingOffset(Ring.Clay, 0, 0);
            point.SetRingOffset(Ring.Vertical, 0, 0);

            // The neighbour in the outgoing horizontal direction also has its offsets zeroed; the
            // lookup always wraps, even on open surfaces.
            Point otherPoint = Points.GetNext(Points[i], outwards ? 1 : -1, true);
            otherPoint.SetRingOffset(Ring.Flat, 0, 0);
            otherPoint.SetRingOffset(Ring.Clay, 0, 0);
            otherPoint.SetRingOffset(Ring.Vertical, 0, 0);
        }
    }

    /// <summary>
    /// Gives every point its own random offset between min and max for one ring, resets its
    /// perpendicular offset to 0, and lets SetRingOffset clamp the value between the neighbouring
    /// rings.
    /// </summary>
    public void RandomizeOffsets(Ring ring, float min, float max)
    {
        foreach (Point point in Points)
        {
            float range = Random.Range(min, max);
            point.SetRingOffset(ring, range, 0);
        }
    }
    
    /// <summary>
    /// True when the chunk is not writing its left connection and this surface is one of its
    /// inputs, the main condition under which UpdateMesh snaps the left ring ends to stored
    /// offsets.
    /// </summary>
    public bool IsRevertingLeft()
    {
        LevelChunk levelChunk = GetComponentInParent<LevelChunk>();
        if (levelChunk == null)
        {
            return false;
        }

        return !levelChunk.IsApplyingToLeftConnection && levelChunk.InputSurfaces.Contains(this);
    }
    
    /// <summary>
    /// Right-hand counterpart, based on output surfaces and the right connection.
    /// </summary>
    public bool IsRevertingRight()
    {
        LevelChunk levelChunk = GetComponentInParent<LevelChunk>();
        if (levelChunk == null)
        {
            return false;
        }

        return !levelChunk.IsApplyingToRightConnection && levelChunk.OutputSurfaces.Contains(this);
    }

    /// <summary>
    /// Only islands are closed loops; neighbour lookups, ring closing and point seeding depend on
    /// this.
    /// </summary>
    public bool IsLooping()
    {
        return SurfaceType == Type.Island;
    }

    /// <summary>
    /// Returns a water's wet points in list order. On an island whose run wraps past the end, the
    /// list is rotated and reversed so the run is contiguous. With points 0 to 5 and the water on
    /// 0, 1, 4 and 5, the rotate loop yields 1, 4, 5, 0 and reversing gives 0, 5, 4, 1. A run
    /// covering every point is left as is.
    /// </summary>
    public List<Point> GetSurfacePointsOfWater(Water water)
    {
        List<Point> points = Points.FindAll(x => x.WaterId == water.Id);

        // Handle that there might be a gap between begin and end because of looping surface; keep them side by side.
        if (IsLooping())
        {
            if (Points[0].WaterId == water.Id && Points.GetLast().WaterId == water.Id)
            {
                if (points.Count != Points.Count)
                {
                    while (Points.IndexOf(points[1]) - Points.IndexOf(points[0]) == 1)
                    {
                        points.Add(points[0]);
                        points.RemoveAt(0);
                    }

                    points.Reverse();
                }
            }
        }
        
        return points;
    }

    /// <summary>
    /// Passing true includes inactive ancestors, unlike the GetComponentInParent calls elsewhere.
    /// The nearest chunk's theme is used, or the default theme when there is none.
    /// </summary>
    public Theme GetLevelTheme()
    {
        LevelChunk[] levelChunks = GetComponentsInParent<LevelChunk>(true);
        LevelChunk levelChunk = levelChunks.Length > 0 ? levelChunks[0] : null;
        
        return levelChunk != null ? levelChunk.GetTheme() : Theme.GetDefault();
    }

#region Help Functions

    /// <summary>
    /// Fetches components once, also in the editor because of ExecuteInEditMode.
    /// </summary>
    private void Awake()
    {
        InitializeIfNeeded();
    }

    /// <summary>
    /// Applies materials at start, so a loaded surface shows its theme without a mesh rebuild.
    /// </summary>
    private void Start()
    {
        UpdateMaterials();
    }

    /// <summary>
    /// MeshGenerationHelper offsets each node along the node line by the given contraction, which
    /// is negated for ceilings and islands as in GetContractedPosition, and the node is placed at z
    /// offsetZ. The result has exactly one vertex per node.
    /// </summary>
    private List<Vector3> GenerateWaterRing(List<Vector2> nodes, float offsetZ, float contraction, bool startsOnOuterEdge, bool endsOnOuterEdge)
    {
        var points = new List<Vector3>();        

        if (SurfaceType == Type.Ceiling || SurfaceType == Type.Island)
        {
            contraction *= -1;
        }

        for (int i = 0; i < nodes.Count; i++)
        {
            Vector3 nodePoint = MeshGenerationHelper.GetContractedPositionOnLine(nodes, i, contraction);
            nodePoint.z      = offsetZ;

            points.Add(nodePoint);
        }

        return points;
    }

    /// <summary>
    /// Produces one vertex per point. Each point is moved by the ring contraction, or
    /// contractionInWater for wet points, plus its own ring offset, then slid by its perpendicular
    /// offset and placed at the ring's z. Colours carry the ring in RGB and alternative colouring
    /// in alpha.
    /// </summary>
    private List<Vector3> GenerateRing(float offsetZ, float contraction, float contractionInWater, Ring ringType, out List<Color> colors)
    {
        var points = new List<Vector3>();
        colors     = new List<Color>();

        for (int i = 0; i < Points.Count; i++)
        {
            float contractionCurrent = Points[i].HasWater ? contractionInWater : contraction;
            contractionCurrent      += Points[i].GetRingOffset(ringType);
            float perpendicularCurrent = Points[i].GetRingPerpendicularOffset(ringType);
            
            Vector3 contractedPoint  = GetContractedPosition(i, contractionCurrent, perpendicularCurrent);
            bool isAlternativeEdge   = ringType == Ring.Edge && Points[i].HasAlternativeColors;
            contractedPoint.z        = offsetZ + (isAlternativeEdge ? ALTERNATIVE_EDGE_OFFSET_Z : 0f);
            points.Add(contractedPoint);

            colors.Add(GetVertexColor(ringType, Points[i].HasAlternativeColors));
        }

        return points;
    }

    /// <summary>
    /// Builds the base ring, then adds curve-shaped vertices wherever a wet point meets a dry
    /// neighbour. For islands it repeats the first vertex at the end to close the ring.
    /// </summary>
    private List<Vector3> GenerateRing(float offsetZ, float contraction, float contractionInWater, AnimationCurve waterStartCurve, Ring ringType, out List<Color> colors)
    {
        // Generate base ring.
        List<Vector3> points = GenerateRing(offsetZ, contraction, contractionInWater, ringType, out colors);

        // Apply extra points in between the corners when there's a water transition.
        for (int i = Points.Count - 1; i >= 0; i--)
        {
            // Walking backwards means insertions at i and i + 1 only shift entries already
            // visited, so points[j] still matches Points[j] for every j still to come.
            Point current  = Points[i % Points.Count];
            Point next     = Points.GetNext(current, +1, IsLooping());
            Point last     = Points.GetNext(current, -1, IsLooping());

            int indexNext  = Points.IndexOf(next);
            int indexLast  = Points.IndexOf(last);

            Color color    = GetVertexColor(ringType, current.HasAlternativeColors);

            // INSERT AFTER
            if (next != null && !next.HasWater && current.HasWater && WaterCurve != null && WaterCurve.name != "None")
            {
                // Insert after: a wet point followed by a dry one gets one vertex per curve key
                // between them, with colours fading toward the dry neighbour's.
                var curvePoints = new List<Vector3>();
                var curveColors = new List<Color>();

                Color nextColor = GetVertexColor(ringType, next.HasAlternativeColors);

                for (int ci = waterStartCurve.keys.Length - 1; ci >= 0; ci--)
                {
                    float time     = waterStartCurve.keys[ci].time;
                    // contract = 1 - value, so each key's value sets how far it moves from the
                    // current vertex toward the anchors. A key with time 1 and value 0 lands
                    // exactly on the current point's contracted position.
                    float contract = 1 - waterStartCurve.keys[ci].value;

                    Vector3 currentContractedPoint = GetContractedPosition(i,     contractionInWater + current.GetRingOffset(ringType));
                    Vector3 nextContractedPoint    = GetContractedPosition(indexNext, contraction + next.GetRingOffset(ringType));

                    Vector2 nextDirectionIn, nextDirectionOut;
                    GetPointNormal(indexNext, out nextDirectionIn, out nextDirectionOut);

                    Vector2 normalCurrentDirectionIn, normalCurrentDirectionOut;
                    Vector2 normalCurrent = GetPointNormal(i, out normalCurrentDirectionIn, out normalCurrentDirectionOut);
                    
                    // mixAnchors is where the line along the next point's outgoing direction meets
                    // the line along the current normal; mixAnchors2 is found the same way from
                    // the opposite offset and the current incoming direction.
                    Vector3 mixAnchors = MathHelper.GetLineIntersection(nextContractedPoint, nextContractedPoint + new Vector3(nextDirectionOut.x, nextDirectionOut.y), currentContractedPoint, currentContractedPoint + new Vector3(normalCurrent.x, normalCurrent.y));
                    Vector3 mixPoint2   = Vector3.Lerp(currentContractedPoint, mixAnchors, 1 - contract);

                    Vector3 mixAnchors2 = MathHelper.GetLineIntersection(nextContractedPoint, nextContractedPoint + (currentContractedPoint - mixAnchors), currentContractedPoint, currentContractedPoint + new Vector3(normalCurrentDirectionIn.x, normalCurrentDirectionIn.y));
                    Vector3 mixPoint1   = Vector3.Lerp(mixAnchors2, nextContractedPoint, 1 - contract);

                    Vector3 mixPoints   = Vector3.Lerp(mixPoint2, mixPoint1, 1 - time);
                    mixPoints.z         = offsetZ;

                    curvePoints.Add(mixPoints);
                    // The colour fraction is ci divided by the key count, so even the last key
                    // stops short of the neighbour's colour; with four keys the fractions are 0,
                    // 0.25, 0.5 and 0.75.
                    curveColors.Add(Color.Lerp(color, nextColor, (float)ci / (float)waterStartCurve.keys.Length));
                }

                // Inserted right after vertex i. Because the keys were walked backwards, the
                // stored order runs from the last key to the first.
                points.InsertRange(i + 1, curvePoints);
                colors.InsertRange(i + 1, curveColors);
            }

            // INSERT BEFORE
            if (last != null && !last.HasWater && current.HasWater && WaterCurve != null && WaterCurve.name != "None")
            {
                // Insert before: a wet point preceded by a dry one gets the mirrored treatment,
                // with keys walked forwards.
                var curvePoints = new List<Vector3>();
                var curveColors = new List<Color>();

                Color lastColor = GetVertexColor(ringType, last.HasAlternativeColors);

                for (int ci = 0; ci < waterStartCurve.keys.Length; ci++)
                {
                    float time     = waterStartCurve.keys[ci].time;
                    float contract = 1 - waterStartCurve.keys[ci].value;

                    Vector3 currentContractedPoint = GetContractedPosition(i,     contractionInWater + current.GetRingOffset(ringType));
                    Vector3 lastContractedPoint    = GetContractedPosition(indexLast, contraction + last.GetRingOffset(ringType));

                    Vector2 lastDirectionIn, lastDirectionOut;
                    GetPointNormal(indexLast, out lastDirectionIn, out lastDirectionOut);

                    Vector2 normalCurrentDirectionIn, normalCurrentDirectionOut;
                    Vector2 normalCurrent = GetPointNormal(i, out normalCurrentDirectionIn, out normalCurrentDirectionOut);
                    
                    Vector3 mixAnchors    = MathHelper.GetLineIntersection(lastContractedPoint, lastContractedPoint + new Vector3(lastDirectionOut.x, lastDirectionOut.y), currentContractedPoint, currentContractedPoint + new Vector3(normalCurrent.x, normalCurrent.y));
                    Vector3 mixPoint2     = Vector3.Lerp(currentContractedPoint, mixAnchors, 1 - contract);

                    Vector3 mixAnchors2   = MathHelper.GetLineIntersection(lastContractedPoint, lastContractedPoint + (currentContractedPoint - mixAnchors), currentContractedPoint, currentContractedPoint - new Vector3(normalCurrentDirectionOut.x, normalCurrentDirectionOut.y));
                    Vector3 mixPoint1     = Vector3.Lerp(mixAnchors2, lastContractedPoint, 1 - contract);

                    // Here the blend runs from mixPoint1 to mixPoint2 by time, so a key with time
                    // 1 and value 0 again lands on the current vertex.
                    Vector3 mixPoints     = Vector3.Lerp(mixPoint1, mixPoint2, time);
                    mixPoints.z           = offsetZ;

                    curvePoints.Add(mixPoints);
                    curveColors.Add(Color.Lerp(color, lastColor, (float)ci / (float)waterStartCurve.keys.Length));
                }

                // Inserted before vertex i, between the dry previous vertex and the wet current
                // one.
                points.InsertRange(i, curvePoints);
                colors.InsertRange(i, curveColors);
            }
        }

        // Add first point twice if looping.
        if (IsLooping())
        {
            // The repeated vertex lets strips and fills treat the island ring as closed without
            // special cases.
            points.Add(points[0]);
            colors.Add(colors[0]);
        }

        return points;
    }

    private bool ShouldFlipMeshFaces()
    {
        return SurfaceType == Type.Ceiling || SurfaceType == Type.Island;
    }
    
    private bool IsIsland()
    {
        return SurfaceType == Type.Island;
    }

    /// <summary>
    /// True when the water's first wet point is not the surface's first point, meaning the water
    /// begins inside the surface; an empty run gives false.
    /// </summary>
    private bool ContainsStartOfWater(Water water)
    {
        List<Point> surfacePoints = GetSurfacePointsOfWater(water);
        if (surfacePoints.Count == 0)
        {
            return false;
        }

        return surfacePoints[0] != Points[0];
    }

    /// <summary>
    /// True when the water's last wet point is not the surface's last point; an empty run gives
    /// false.
    /// </summary>
    private bool ContainsEndOfWater(Water water)
    {
        List<Point> surfacePoints = GetSurfacePointsOfWater(water);
        if (surfacePoints.Count == 0)
        {
            return false;
        }

        return surfacePoints.GetLast() != Points.GetLast();
    }

    /// <summary>
    /// Seeds a new surface: islands get three points on a circle of radius 5, and open surfaces
    /// with fewer than two points get (-5, 0) and (5, 0).
    /// </summary>
    private void InitializePointsIfNeeded()
    {
        // Initialize points if they are uninitialized.
        if (IsLooping())
        {
            while (Points.Count < 3)
            {
                // In this branch IsIsland is true, so the angle steps by -120 degrees: (0, 5),
                // then about (-4.33, -2.5), then (4.33, -2.5).
                Points.Add(new Point { Position = 5 * new Vector2(Mathf.Sin(Points.Count / 3f * Mathf.PI * 2 * (IsIsland() ? -1 : 1)), Mathf.Cos(Points.Count / 3f * Mathf.PI * 2 * (IsIsland() ? -1 : 1))) });
            }
        }
        else if (Points.Count < 2)
        {
            while (Points.Count < 2)
            {
                Points.Add(new Point { Position = new Vector2() });
            }

            // This also overwrites the position of a single existing point.
            Points[0].Position = Vector2.left * 5;
            Points[1].Position = Vector2.right * 5;
        }
    }

    private void InitializeIfNeeded()
    {
        // Ensure mesh and collider references exist.
        if (isInitialized)
        {
            return;
        }

        Initialize();
    }

    /// <summary>
    /// Fetches the mesh filter and collider, fills an empty id, and turns off shadow casting,
    /// shadow receiving and light probes on the renderer. An existing shared mesh is required,
    /// because nothing here creates one.
    /// </summary>
    private void Initialize()
    {
        isInitialized = true;

        if (string.IsNullOrEmpty(id))
        {
            id = GenerateGUID();
        }

        meshFilter           = GetComponent<MeshFilter>();
        polygonCollider      = GetComponent<PolygonCollider2D>();

        if (meshFilter.sharedMesh == null)
        {
            LevelChunk levelChunk = GetComponentInParent<LevelChunk>();
            Debug.LogError("No mesh exists for surface '" + gameObject.name + "' in chunk '" + (levelChunk != null ? levelChunk.name:"not found") + "'.");
            // Without a mesh the object is destroyed here and the method returns.
            DestroyImmediate(gameObject);
            return;
        }

        Renderer     renderer        = GetComponent<Renderer>();
        renderer.shadowCastingMode   = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.lightProbeUsage     = UnityEngine.Rendering.LightProbeUsage.Off;
        renderer.receiveShadows      = false;
    }

    /// <summary>
    /// A null field falls back to the default curve asset, whose edge, clay and ground curves feed
    /// the rings in UpdateMesh.
    /// </summary>
    private WaterCurve GetWaterCurve()
    {
        return WaterCurve == null ? global::WaterCurve.GetDefault() : WaterCurve;
    }
    
    /// <summary>
    /// Encodes the ring in RGB: Flat is (0, 0, 0), Edge red, Clay green, Vertical blue, and Shadow
    /// red plus green. Alpha 1 marks alternative colouring, so an alternative Edge vertex is (1, 0,
    /// 0, 1).
    /// </summary>
    private Color GetVertexColor(Ring ringType, bool isAlternative = false)
    {
        var result = new Color(0, 0, 0, 0);

        switch (ringType)
        {
            case Ring.Flat:   break;
            case Ring.Edge:   result.r = 1; break;
            case Ring.Clay:   result.g = 1; break;
            case Ring.Vertical:   result.b = 1; break;
            case Ring.Shadow: result.r = 1; result.g = 1; break;          
        }
        
        if (isAlternative)
        {
            result.a = 1;
        }

        return result;
    }

    
    private string GenerateGUID()
    {
        return "Can't generate ID in runtime";
    }

#endregion
    
    /// <summary>
    /// A control point with its wetness and colour flags, its water link and its per-ring offsets
    /// along the normal; new points start with a copy of DefaultRingOffsets.
    /// </summary>
    [Serializable]
    public class Point
    {
        [Serializable]
        public class RingOffset
        {
            public Ring Ring;
            public float Offset;
            public float PerpendicularOffset;
        }

        /// <summary>
        /// Listed in ring order with rising values: the flat ring sits 0.8 to one side of the
        /// point, the edge ring on it, and the clay and vertical rings 0.2 and 2.5 to the other
        /// side. SetRingOffset relies on this list order for clamping.
        /// </summary>
        private static readonly List<RingOffset> DefaultRingOffsets = new List<RingOffset>
                                                                      {
                                                                          new RingOffset { Ring = Ring.Flat,     Offset = -0.8f },
                                                                          new RingOffset { Ring = Ring.Edge,     Offset = 0f },
                                                                          new RingOffset { Ring = Ring.Clay,     Offset = 0.2f },
                                                                          new RingOffset { Ring = Ring.Vertical, Offset = 2.5f }
                                                                      };
        
        public bool                 HasWater;
        public bool                 HasAlternativeColors;
        /// <summary>
        /// Used as the outer water node's offset when a water reaches an open end of the surface;
        /// UpdateMesh may replace it from connection data.
        /// </summary>
        public Vector2              WaterOffset   = Vector2.up * 2.0f;
        /// <summary>
        /// Refers to Water.Id; UpdateWaters maintains it and clears it on dry points.
        /// </summary>
        public string               WaterId;
        public Vector2              Position;
        /// <summary>
        /// Order is significant, because SetRingOffset clamps each entry between its list
        /// neighbours.
        /// </summary>
        public List<RingOffset>     RingOffsets   = new List<RingOffset>();

        public Point()
        {
            ResetRingOffsets();
        }

        /// <summary>
        /// Removes any Shadow entries, stores nothing for Shadow itself, and clamps the new offset
        /// between the previous and next entries in list order. With the defaults, setting Clay to
        /// 3 stores 2.5 (the Vertical value) and setting it to -1 stores 0 (the Edge value). A
        /// newly added entry is appended at the end, so it is clamped only from below.
        /// </summary>
        public void SetRingOffset(Ring ringType, float offset, float perpendicularOffset)
        {
            RingOffsets.RemoveAll(x => x.Ring == Ring.Shadow);

            if (ringType == Ring.Shadow)
            {
                return;
            }

            RingOffset offsetObj = RingOffsets.Find(x => x.Ring == ringType);
            if (offsetObj == null)
            {
                offsetObj = new RingOffset { Ring = ringType };
                RingOffsets.Add(offsetObj);
            }

            RingOffset last = RingOffsets.GetNext(offsetObj, -1, false);
            if (last != null)
            {
                offset = Mathf.Max(offset, last.Offset);
            }

            RingOffset next = RingOffsets.GetNext(offsetObj, +1, false);
            if (next != null)
            {
                offset = Mathf.Min(offset, next.Offset);
            }

            offsetObj.Offset = offset;
            offsetObj.PerpendicularOffset = perpendicularOffset;
        }

        /// <summary>
        /// A missing entry is created with offset 0 and appended; this includes Shadow, which the
        /// next SetRingOffset removes again.
        /// </summary>
        public float GetRingOffset(Ring ringType)
        {
            RingOffset offsetObj = RingOffsets.Find(x => x.Ring == ringType);
            if (offsetObj == null)
            {
                offsetObj = new RingOffset { Ring = ringType };
                RingOffsets.Add(offsetObj);
            }

            return offsetObj.Offset;
        }

        public float GetRingPerpendicularOffset(Ring ringType)
        {
            RingOffset offsetObj = RingOffsets.Find(x => x.Ring == ringType);
            if (offsetObj == null)
            {
                offsetObj = new RingOffset { Ring = ringType };
                RingOffsets.Add(offsetObj);
            }

            return offsetObj.PerpendicularOffset;
        }

        /// <summary>
        /// Copies the defaults entry by entry, so points never share RingOffset objects with the
        /// static list.
        /// </summary>
        public void ResetRingOffsets()
        {
            RingOffsets.Clear();
            foreach (RingOffset ringOffset in DefaultRingOffsets)
            {
                var offset = new RingOffset { Ring = ringOffset.Ring, Offset = ringOffset.Offset, PerpendicularOffset = ringOffset.PerpendicularOffset };
                RingOffsets.Add(offset);
            }
        }

        public void ResetPerpendicularRingOffsets()
        {
            RingOffsets.ForEach(x => x.PerpendicularOffset = 0);
        }
    }

    /// <summary>
    /// A water is identified by Id, which points reference through WaterId; its Points are the
    /// extra nodes placed between the run's two outer nodes.
    /// </summary>
    [Serializable]
    public class Water
    {
        public string         Id;
        /// <summary>
        /// Local-space nodes; UpdateWaters divides them by x when a run is cut in two.
        /// </summary>
        public List<Vector2>  Points = new List<Vector2>();
    }

    /// <summary>
    /// The order Flat, Edge, Clay, Vertical matches DefaultRingOffsets and the 0 to 3 connection
    /// offset indices. Shadow has no default offset entry and appears as a vertex colour and plane
    /// ring type.
    /// </summary>
    public enum Ring
    {
        Flat     = 0,
        Edge     = 1,
        Clay     = 2,
        Vertical = 3,
        Shadow   = 4
    }

    /// <summary>
    /// Island is the only looping type; Ceiling and Island both flip faces and negate contractions.
    /// </summary>
    public enum Type
    {
        Ceiling,
        Floor,
        Island
    }
}
