/*
 * Gives a landmarks group object the Landmarks hierarchy icon name.
 */
using UnityEngine;

public class LandmarksContainer : MonoBehaviour, IHierarchyIcon
{
    public string HierarchyIconName { get { return "Landmarks"; } }
}
