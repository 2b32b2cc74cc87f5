/*
 * Exposes a chunk's right anchor and adds an editor command that sets three global shader altitude
 * vectors, indices 0 to 2, to zero.
 */
using UnityEngine;

public class SceneryChunk : MonoBehaviour
{
    [Header("Warning: Z pos used to calculate AltitudesLayerIndex")]

    [SerializeField]
    private Transform rightAnchor;

    public Transform RightAnchor
    {
        get { return rightAnchor; }
    }

    [ContextMenu("Reset Altitudes")]
    private void ResetAltitudes()
    {
        for (int i = 0; i < 3; i++)
        {
            Shader.SetGlobalVector("_SceneryAltitudes" + i, Vector4.zero);
        }
    }
}
