/*
 * Defines an asset shared by chunks that meet at one kind of edge. It holds, per edge surface, a
 * list of ring point offsets relative to the anchor, plus the chunk that is allowed to allocate
 * them. LoadAll returns every such asset from its Resources folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[CreateAssetMenu(menuName = "PriteTix/Level Chunk Connection Type", order = 100)]
public class LevelChunkConnectionType : ScriptableObject
{
    [Serializable]
    public class SurfaceConnection
    {
        [UnityEngine.Serialization.FormerlySerializedAs("RightPointOffsetsToAnchor")]
        [SerializeField]
        public List<Vector2> RingPointOffsetsToAnchor = new List<Vector2>();

        public Vector2 GetOffsetToAnchor(int index)
        {
            // An out-of-range index logs a warning and yields zero instead of throwing, so a short
            // list makes water depth read as zero.
            if(index < 0 || index > RingPointOffsetsToAnchor.Count - 1)
            {
                Debug.LogWarning("Can't find ring point offset [" + index + "] in surface connection.");
                return Vector2.zero;
            }

            return RingPointOffsetsToAnchor[index];
        }
    }

    [SerializeField]
    public LevelChunk ApplyingLevelChunk;

    [SerializeField]
    public List<SurfaceConnection> SurfaceConnections = new List<SurfaceConnection>();

    public static IEnumerable<LevelChunkConnectionType> LoadAll()
    {
        return Resources.LoadAll<LevelChunkConnectionType>("Creation/Other/LevelChunkConnectionTypes");
    }
}
