/*
 * Describes one section of a level: its input and output surfaces, left and right anchor points
 * derived from those surfaces, and a shared connection-type asset at each edge. A chunk can claim
 * a connection asset as its applying chunk for one side, and AllocateSurfaceConnections resizes
 * that asset's surface-connection list only when this chunk is the applying one. Changing a
 * connection type rebuilds the meshes of the edge surfaces. Theme lookup prefers an enclosing
 * Level or SurvivalPart over the chunk's own or the default theme.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;

public class LevelChunk : MonoBehaviour
{
    /// <summary>
    /// These values are base priorities that Priority adds to the per-chunk offset; Common (600)
    /// with priority 25 gives 625.
    /// </summary>
    private enum CommonType
    {
        Foundation  = 1000,
        Common  = 600,
        Special = 300
    }

    [SerializeField]
    [AssetDropdown("Creation/Themes", typeof(Theme), true)]
    public Theme Theme;

    [SerializeField]
    [Reorderable]
    public List<Surface> InputSurfaces = new List<Surface>();

    [SerializeField]
    [Reorderable]
    public List<Surface> OutputSurfaces = new List<Surface>();

    [SerializeField]
    private LevelChunkConnectionType connectionTypeLeft;

    [SerializeField]
    private LevelChunkConnectionType connectionTypeRight;

    [SerializeField]
    private CommonType commonType = CommonType.Common;

    [SerializeField]
    private int priority;

    [SerializeField]
    private Vector2 localAnchorLeft;

    [SerializeField]
    private Vector2 localAnchorRight;

    /// <summary>
    /// Records which side holds the claim on the asset, so a chunk using one asset on both edges
    /// reports only one side as applying.
    /// </summary>
    [SerializeField]
    private bool isApplyingRightSide;

    /// <summary>
    /// Stored in chunk-local space and converted on every read, so moving or scaling the chunk
    /// moves the anchor; z is dropped by the Vector2 return.
    /// </summary>
    public Vector2 AnchorLeft
    {
        get
        {
            return transform.TransformPoint(localAnchorLeft);
        }
    }

    public Vector2 AnchorRight
    {
        get
        {
            return transform.TransformPoint(localAnchorRight);
        }
    }

    public float WaterDepthLeft
    {
        get
        {
            // Zero when there are no input surfaces or the first point has no water; otherwise the
            // y offset stored at ring point index 7 of the left connection's first entry, which is
            // zero with a warning if that list is shorter.
            if(InputSurfaces.Count == 0)
            {
                return 0;
            }

            Surface.Point firstPoint = InputSurfaces[0].Points[0];
            if (firstPoint.HasWater == false)
            {
                return 0;
            }

            return ConnectionTypeLeft.SurfaceConnections[0].GetOffsetToAnchor(7).y;
        }
    }

    public float WaterDepthRight
    {
        get
        {
            if (OutputSurfaces.Count == 0)
            {
                return 0;
            }

            // Mirrors WaterDepthLeft, using the last point of the first output surface and the
            // right connection.
            Surface.Point firstPoint = OutputSurfaces[0].Points.GetLast();
            if (firstPoint.HasWater == false)
            {
                return 0;
            }

            return ConnectionTypeRight.SurfaceConnections[0].GetOffsetToAnchor(7).y;
        }
    }

    public LevelChunkConnectionType ConnectionTypeLeft
    {
        get
        {
            return connectionTypeLeft;
        }
    }

    public LevelChunkConnectionType ConnectionTypeRight
    {
        get
        {
            return connectionTypeRight;
        }
    }

    public bool IsApplyingToLeftConnection
    {
        get
        {
            // True only when this chunk is the asset's applying chunk and the side flag says left.
            return ConnectionTypeLeft != null && ConnectionTypeLeft.ApplyingLevelChunk == this && isApplyingRightSide == false;
        }
        set
        {
            if(ConnectionTypeLeft == null)
            {
                return;
            }

            // Setting true takes the claim from any other chunk; setting false clears it only if
            // this chunk holds it, so another chunk's claim survives. A null connection type
            // ignores the set.
            if (value == true)
            {
                ConnectionTypeLeft.ApplyingLevelChunk = this;
                isApplyingRightSide = false;
            }
            else
            {
                if (ConnectionTypeLeft.ApplyingLevelChunk == this)
                {
                    ConnectionTypeLeft.ApplyingLevelChunk = null;
                }
            }
        }
    }

    public bool IsApplyingToRightConnection
    {
        get
        {
            return ConnectionTypeRight != null && ConnectionTypeRight.ApplyingLevelChunk == this && isApplyingRightSide == true;
        }
        set
        {
            if (ConnectionTypeRight == null)
            {
                return;
            }

            if (value == true)
            {
                ConnectionTypeRight.ApplyingLevelChunk = this;
                isApplyingRightSide = true;
            }
            else
            {
                if (ConnectionTypeRight.ApplyingLevelChunk == this)
                {
                    ConnectionTypeRight.ApplyingLevelChunk = null;
                }
            }
        }
    }

    public int Priority
    {
        get
        {
            return (int)commonType + priority;
        }
    }

    public static IEnumerable<LevelChunk> LoadAll()
    {
        // Returns every LevelChunk found under this Resources path.
        return Resources.LoadAll<LevelChunk>("Creation/BuildingBlocks/LevelChunks");
    }

    public void UpdateAnchors()
    {
        // The left anchor is the first point of the first input surface and the right anchor the
        // last point of the first output surface, each taken surface-local to world to
        // chunk-local. With only one side present both anchors collapse onto that point; with
        // neither, both take the previously stored left anchor.
        bool areAnchorsCalculated = false;
        if (InputSurfaces.Count > 0 && InputSurfaces[0] != null)
        {
            localAnchorLeft = transform.InverseTransformPoint(InputSurfaces[0].transform.TransformPoint(InputSurfaces[0].Points[0].Position));
            areAnchorsCalculated = true;
        }

        if (OutputSurfaces.Count > 0 && OutputSurfaces[0] != null)
        {
            localAnchorRight = transform.InverseTransformPoint(OutputSurfaces[0].transform.TransformPoint(OutputSurfaces[0].Points.GetLast().Position));
        }
        else
        {
            localAnchorRight = localAnchorLeft;
        }

        if (areAnchorsCalculated == false)
        {
            localAnchorLeft = localAnchorRight;
        }
    }

    public void SetConnectionTypeLeft(LevelChunkConnectionType connectionType)
    {
        // The same asset returns early, so no mesh rebuild happens.
        if (connectionTypeLeft == connectionType)
        {
            return;
        }

        connectionTypeLeft = connectionType;
        UpdateAllConnectedSurfaceMeshes();
    }

    public void SetConnectionTypeRight(LevelChunkConnectionType connectionType)
    {
        if (connectionTypeRight == connectionType)
        {
            return;
        }

        connectionTypeRight = connectionType;
        UpdateAllConnectedSurfaceMeshes();
    }

    public void UpdateAllSurfaceMeshes()
    {
        Surface[] surfaces = gameObject.GetComponentsInChildren<Surface>();
        foreach(Surface surface in surfaces)
        {
            surface.UpdateMesh();
        }
    }

    public void UpdateAllConnectedSurfaceMeshes()
    {
        // Input and output surfaces are merged through AddDistinct into one list that is then
        // rebuilt in a single pass.
        List<Surface> connectedSurfaces = new List<Surface>(InputSurfaces);

        OutputSurfaces.ForEach(x => connectedSurfaces.AddDistinct(x));

        connectedSurfaces.ForEach(x => x.UpdateMesh());
    }

    // For editor use only (to update the themes for non-running levels).
    public void UpdateLevelTheme()
    {
        // The true argument includes inactive children, so hidden surfaces and decorations get the
        // theme too.
        Surface[] surfaces = GetComponentsInChildren<Surface>(true);
        foreach(Surface surface in surfaces)
        {
            surface.UpdateMaterials();
        }

        ThemedDecoration[] decorations = GetComponentsInChildren<ThemedDecoration>(true);
        foreach(ThemedDecoration decoration in decorations)
        {
            decoration.UpdateVisibility(GetTheme(), this);
        }
    }

    public void AllocateSurfaceConnections()
    {
        // Anchors are refreshed first so they match the current surfaces.
        UpdateAnchors();

        if (connectionTypeLeft != null)
        {
            // The left list is sized when this chunk applies to the left side, or applies to the
            // right side with the same asset on both edges; it is cleared and refilled with empty
            // entries only when the count differs, so stored offsets survive while the count
            // matches.
            if(IsApplyingToLeftConnection || (IsApplyingToRightConnection && connectionTypeRight == connectionTypeLeft))
            {
                if (connectionTypeLeft.SurfaceConnections.Count != InputSurfaces.Count)
                {
                    connectionTypeLeft.SurfaceConnections.Clear();

                    for (int i = 0; i < InputSurfaces.Count; i++)
                    {
                        connectionTypeLeft.SurfaceConnections.Add(new LevelChunkConnectionType.SurfaceConnection());
                    }
                }
            }
        }

        if (connectionTypeRight != null)
        {
            if (IsApplyingToRightConnection || (IsApplyingToLeftConnection && connectionTypeLeft == connectionTypeRight))
            {
                if (connectionTypeRight.SurfaceConnections.Count != OutputSurfaces.Count)
                {
                    connectionTypeRight.SurfaceConnections.Clear();

                    for (int i = 0; i < OutputSurfaces.Count; i++)
                    {
                        connectionTypeRight.SurfaceConnections.Add(new LevelChunkConnectionType.SurfaceConnection());
                    }
                }
            }
        }

        SetConnectionTypesDirty();
    }

    public List<LevelChunkConnectionType.SurfaceConnection> GetSurfaceConnections(bool left)
    {
        // Builds new entries without writing into any asset; each surface's mesh is rebuilt first
        // so its vertex offsets reflect current geometry, and new List copies them so the result
        // does not share the surface's collection.
        UpdateAnchors();

        List<LevelChunkConnectionType.SurfaceConnection> result = new List<LevelChunkConnectionType.SurfaceConnection>();
        
        List<Surface> surfaces = left ? InputSurfaces : OutputSurfaces;
        foreach(Surface surface in surfaces)
        {
            LevelChunkConnectionType.SurfaceConnection connection = new LevelChunkConnectionType.SurfaceConnection();

            surface.UpdateMesh();
            connection.RingPointOffsetsToAnchor = new List<Vector2>(left ? surface.LeftVertexOffsets : surface.RightVertexOffsets);

            result.Add(connection);
        }

        return result;
    }

    public void SetConnectionTypesDirty()
    {
    }

    public Theme GetTheme()
    {
        // Precedence is an enclosing Level, then an enclosing SurvivalPart, then the assigned
        // Theme, then Theme.GetDefault().
        Level level = GetComponentInParent<Level>();
        SurvivalPart section = GetComponentInParent<SurvivalPart>();

        if (level != null)
        {
            return level.GetTheme();
        }
        else if(section != null)
        {
            return section.GetTheme();
        }
        else if(Theme != null)
        {
            return Theme;
        }
        else
        {
            return Theme.GetDefault();
        }
    }

    public void CalculateOuterPositions(out Vector3 min, out Vector3 max)
    {
        // Nullable bounds start empty and the first point seeds them; points (0,2) and (5,-1) give
        // min (0,-1) and max (5,2). With no points, both fall back to the chunk position, and z
        // always comes from the chunk.
        float? minX = null, minY = null, maxX = null, maxY = null;

        Surface[] surfaces = gameObject.GetComponentsInChildren<Surface>();
        foreach (Surface surface in surfaces)
        {
            foreach (Surface.Point point in surface.Points)
            {
                Vector3 worldPosition = surface.transform.TransformPoint(point.Position);
                if (minX.HasValue == false) minX = worldPosition.x;
                if (minY.HasValue == false) minY = worldPosition.y;
                if (maxX.HasValue == false) maxX = worldPosition.x;
                if (maxY.HasValue == false) maxY = worldPosition.y;

                minX = Mathf.Min(minX.Value, worldPosition.x);
                minY = Mathf.Min(minY.Value, worldPosition.y);
                maxX = Mathf.Max(maxX.Value, worldPosition.x);
                maxY = Mathf.Max(maxY.Value, worldPosition.y);
            }
        }

        min = !minX.HasValue ? transform.position : new Vector3(minX.Value, minY.Value, transform.position.z);
        max = !maxX.HasValue ? transform.position : new Vector3(maxX.Value, maxY.Value, transform.position.z);
    }
}
