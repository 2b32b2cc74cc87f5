/*
 * Keeps a static list of every live CameraTarget, added on Awake and removed on destroy;
 * CameraPositioner scans it each frame and reads IsBurning.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
    public static List<CameraTarget> Instances { get { return instances; } }

    public bool IsBurning;

    private static readonly List<CameraTarget> instances = new List<CameraTarget>();

    private void Awake()
    {
        instances.Add(this);
    }

    private void OnDestroy()
    {
        instances.Remove(this);
    }
}
