using System.Collections.Generic;
using UnityEngine;

// Needs Mesh.colors from the engine stand-in.
public static partial class MeshGenerationHelper
{
    static partial void AppendColors(Mesh mesh, List<Color> colors)
    {
        var all = new List<Color>(mesh.colors);
        all.AddRange(colors);
        mesh.colors = all.ToArray();
    }
}
