using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the surface meshes: strips between two rings of points, and filled polygons. Each call
/// appends its vertices to the mesh and its triangles to one submesh, so several calls build one
/// mesh with a submesh per material.
/// </summary>
public static class MeshGenerationHelper
{
    /// <summary>
    /// A strip of quads joining ring a to ring b point by point: quad i spans a[i], a[i+1], b[i+1]
    /// and b[i]. Faces point the way a floor ring's do (rings running left to right with b below
    /// a, seen from the camera); flip turns them round. Every vertex of ring a gets uv (0, uvYA)
    /// and of ring b (0, uvYB), and the color at its index. With applyAlpha, the colors' alpha is
    /// replaced along the strip: alphaStart at the first point, alphaEnd at the last and
    /// alphaMiddle at those between, so an end can fade out.
    /// </summary>
    public static void GenerateStrip(ref Mesh mesh, List<Vector3> ringA, List<Vector3> ringB, List<Color> colors, bool flip, int submesh, bool recalculateBounds, float uvYA, float uvYB, float alphaStart, float alphaMiddle, float alphaEnd, bool applyAlpha = true)
    {
        int count = Mathf.Min(ringA.Count, ringB.Count);
        if (count < 2)
        {
            return;
        }

        var vertices = new List<Vector3>(mesh.vertices);
        var uvs = new List<Vector2>(mesh.uv);
        var vertexColors = new List<Color>();
        int start = vertices.Count;

        for (int ring = 0; ring < 2; ring++)
        {
            List<Vector3> points = ring == 0 ? ringA : ringB;
            float uvY = ring == 0 ? uvYA : uvYB;

            for (int i = 0; i < count; i++)
            {
                vertices.Add(points[i]);
                uvs.Add(new Vector2(0f, uvY));

                Color color = colors[Mathf.Min(i, colors.Count - 1)];
                if (applyAlpha)
                {
                    color.a = i == 0 ? alphaStart : i == count - 1 ? alphaEnd : alphaMiddle;
                }
                vertexColors.Add(color);
            }
        }

        var triangles = new List<int>(mesh.GetTriangles(submesh));
        for (int i = 0; i < count - 1; i++)
        {
            int a0 = start + i;
            int a1 = start + i + 1;
            int b0 = start + count + i;
            int b1 = start + count + i + 1;

            AddTriangle(triangles, a0, a1, b0, flip);
            AddTriangle(triangles, b0, a1, b1, flip);
        }

        Apply(mesh, vertices, uvs, vertexColors, triangles, submesh, recalculateBounds);
    }

    /// <summary>
    /// GenerateStrip with one color for every vertex.
    /// </summary>
    public static void GenerateStrip(ref Mesh mesh, List<Vector3> ringA, List<Vector3> ringB, Color color, bool flip, int submesh, bool recalculateBounds, float uvYA, float uvYB, float alphaStart, float alphaMiddle, float alphaEnd, bool applyAlpha = true)
    {
        GenerateStrip(ref mesh, ringA, ringB, new List<Color> { color }, flip, submesh, recalculateBounds, uvYA, uvYB, alphaStart, alphaMiddle, alphaEnd, applyAlpha);
    }

    /// <summary>
    /// Fills the polygon outlined by points (closed from the last back to the first; it may be
    /// concave) with triangles that keep the outline's winding, so a clockwise outline faces the
    /// camera. Every vertex gets the color and the uv.
    /// </summary>
    public static void GenerateFillMesh(ref Mesh mesh, List<Vector3> points, Color color, int submesh, bool recalculateBounds, Vector2 uv = default(Vector2))
    {
        if (points.Count < 3)
        {
            return;
        }

        var vertices = new List<Vector3>(mesh.vertices);
        var uvs = new List<Vector2>(mesh.uv);
        var vertexColors = new List<Color>();
        int start = vertices.Count;

        foreach (Vector3 point in points)
        {
            vertices.Add(point);
            uvs.Add(uv);
            vertexColors.Add(color);
        }

        var triangles = new List<int>(mesh.GetTriangles(submesh));
        foreach (int index in Triangulate(points))
        {
            triangles.Add(start + index);
        }

        Apply(mesh, vertices, uvs, vertexColors, triangles, submesh, recalculateBounds);
    }

    /// <summary>
    /// Node i of an open line moved sideways by contraction, along the average of the normals of
    /// the segments meeting there (a single segment's normal at the ends). The offset grows at
    /// bends so a band keeps its thickness around corners. Positive contraction moves to the
    /// right of the line's direction, i.e. below a line running left to right.
    /// </summary>
    public static Vector2 GetContractedPositionOnLine(List<Vector2> nodes, int i, float contraction)
    {
        Vector2 node = nodes[i];
        if (contraction == 0 || nodes.Count < 2)
        {
            return node;
        }

        Vector2 directionIn = i > 0 ? (node - nodes[i - 1]).normalized : (nodes[i + 1] - node).normalized;
        Vector2 directionOut = i < nodes.Count - 1 ? (nodes[i + 1] - node).normalized : directionIn;

        Vector2 normalIn = new Vector2(directionIn.y, -directionIn.x);
        Vector2 normal = new Vector2(directionIn.y + directionOut.y, -(directionIn.x + directionOut.x));
        if (normal.sqrMagnitude < 1e-8f)
        {
            normal = normalIn;
        }
        normal.Normalize();

        // The 1/cos term keeps the band's thickness at a bend, as Surface.GetContractedPosition
        // does.
        float cos = Vector2.Dot(normal, normalIn);
        float length = Mathf.Abs(cos) > 1e-3f ? contraction / cos : contraction;

        return node + normal * length;
    }

    private static void AddTriangle(List<int> triangles, int a, int b, int c, bool flip)
    {
        triangles.Add(a);
        if (flip)
        {
            triangles.Add(c);
            triangles.Add(b);
        }
        else
        {
            triangles.Add(b);
            triangles.Add(c);
        }
    }

    private static void Apply(Mesh mesh, List<Vector3> vertices, List<Vector2> uvs, List<Color> colors, List<int> triangles, int submesh, bool recalculateBounds)
    {
        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
        AppendColors(mesh, colors);
        mesh.SetTriangles(triangles.ToArray(), submesh);

        if (recalculateBounds)
        {
            mesh.RecalculateBounds();
        }
    }

    /// <summary>
    /// Appends the new vertices' colors to the mesh's.
    /// </summary>
    private static void AppendColors(Mesh mesh, List<Color> colors)
    {
        var all = new List<Color>(mesh.colors);
        all.AddRange(colors);
        mesh.colors = all.ToArray();
    }

    /// <summary>
    /// Ear clipping in the x/y plane. Returns indices into points, three per triangle, each
    /// triangle wound the same way as the outline.
    /// </summary>
    private static List<int> Triangulate(List<Vector3> points)
    {
        var result = new List<int>();
        var remaining = new List<int>();
        for (int i = 0; i < points.Count; i++)
        {
            remaining.Add(i);
        }

        float area = 0f;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 p = points[i];
            Vector3 q = points[(i + 1) % points.Count];
            area += p.x * q.y - q.x * p.y;
        }
        float orientation = area >= 0f ? 1f : -1f;

        int guard = remaining.Count * remaining.Count;
        int index = 0;
        while (remaining.Count > 3 && guard-- > 0)
        {
            int count = remaining.Count;
            int previous = remaining[(index + count - 1) % count];
            int current = remaining[index % count];
            int next = remaining[(index + 1) % count];

            if (Mathf.Abs(Cross(points[previous], points[current], points[next])) < 1e-6f)
            {
                // A point on a straight stretch of the outline adds no area; it is dropped.
                remaining.RemoveAt(index % count);
                index = Mathf.Max(index % (count - 1) - 1, 0);
            }
            else if (IsEar(points, remaining, previous, current, next, orientation))
            {
                result.Add(previous);
                result.Add(current);
                result.Add(next);
                remaining.RemoveAt(index % count);
                index = Mathf.Max(index % (count - 1) - 1, 0);
            }
            else
            {
                index = (index + 1) % count;
            }
        }

        if (remaining.Count == 3)
        {
            result.Add(remaining[0]);
            result.Add(remaining[1]);
            result.Add(remaining[2]);
        }
        else if (remaining.Count > 3)
        {
            // A self-crossing outline leaves no ear; the rest is fanned so nothing goes missing.
            for (int i = 1; i < remaining.Count - 1; i++)
            {
                result.Add(remaining[0]);
                result.Add(remaining[i]);
                result.Add(remaining[i + 1]);
            }
        }

        return result;
    }

    private static bool IsEar(List<Vector3> points, List<int> remaining, int previous, int current, int next, float orientation)
    {
        Vector2 a = points[previous];
        Vector2 b = points[current];
        Vector2 c = points[next];

        // The corner must turn the outline's way; a reflex corner is no ear.
        if (Cross(a, b, c) * orientation <= 0f)
        {
            return false;
        }

        foreach (int other in remaining)
        {
            if (other == previous || other == current || other == next)
            {
                continue;
            }

            Vector2 p = points[other];
            if (p == a || p == b || p == c)
            {
                continue;
            }

            if (Cross(a, b, p) * orientation >= 0f && Cross(b, c, p) * orientation >= 0f && Cross(c, a, p) * orientation >= 0f)
            {
                return false;
            }
        }

        return true;
    }

    private static float Cross(Vector2 a, Vector2 b, Vector2 c)
    {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }
}
