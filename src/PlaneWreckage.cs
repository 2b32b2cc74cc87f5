using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A set of wreckage chunks born from the PlaneWreakage prefab,
/// The wreckage can be pushed and that will push the wreckage chunks
/// with random rotations.
/// </summary>
public class PlaneWreckage : MonoBehaviour
{
    [SerializeField]
    private PooledEffect fireEffectPrefab;

    private PlaneWreckageChunk[] wreckageChunks;

    void Awake()
    {
        // Added at runtime, so the prefab does not need the component.
        gameObject.AddComponent<LevelElement>();
        // Includes inactive children, so the chunks are cached even while disabled.
        wreckageChunks = GetComponentsInChildren<PlaneWreckageChunk>(true);
    }

    /// <summary>
    /// Emits the wreckage pieces on initial speed
    /// </summary>
    public void Emit(Vector2 speed)
    {
        // Every chunk gets the same fire prefab; each chunk's own emitFire flag decides if it
        // burns.
        foreach (PlaneWreckageChunk chunk in wreckageChunks)
        {
            chunk.Initialize(speed, fireEffectPrefab);
        }
    }
}
