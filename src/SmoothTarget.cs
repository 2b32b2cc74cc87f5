/*
 * Eases a pawn's position, rotation and scale toward this object's own each frame. A static
 * registry lets SetPawn release the pawn from every registered target first, this one included,
 * before claiming it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmoothTarget : MonoBehaviour
{
    private static List<SmoothTarget> instances = new List<SmoothTarget>();

    [SerializeField]
    private float easeFactor;
    [SerializeField]
    private Transform pawn;

    public void SetPawn(Transform pawn)
    {
        instances.ForEach(x => x.UnsetPawn(pawn));
        this.pawn = pawn;
    }

    public void UnsetPawn(Transform pawn)
    {
        if (this.pawn == pawn)
        {
            this.pawn = null;
        }
    }

    public void UnsetPawn()
    {
        pawn = null;
    }

    private void Awake()
    {
        instances.Add(this);
    }

    private void OnDestroy()
    {
        instances.Remove(this);
    }

    private void Update()
    {
        if (pawn == null)
        {
            return;
        }

        // The lerp weight is 1 - easeFactor: 0 snaps at once, 0.9 closes 10% of the gap each
        // frame, and 1 never moves. The result depends on frame rate.
        pawn.transform.position = Vector3.Lerp(pawn.transform.position, transform.position, 1.0f - easeFactor);
        pawn.transform.rotation = Quaternion.Lerp(pawn.transform.rotation, transform.rotation, 1.0f - easeFactor);
        pawn.transform.localScale = Vector3.Lerp(pawn.transform.localScale, transform.localScale, 1.0f - easeFactor);
    }
}
