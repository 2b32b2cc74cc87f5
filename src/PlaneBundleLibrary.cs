/*
 * Loads the library asset from Resources the first time Instance is read, copies its bundle list
 * and gives each bundle its list position as BundleIndex, so the first bundle gets 0.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Plane Bundle Library", order = 200)]
public class PlaneBundleLibrary : ScriptableObject
{
    private const string RESOURCE_PATH = "Content/Planes/Production/PlaneBundleLibrary";

    [SerializeField] private List<PlaneBundle> bundles;
    
    private static PlaneBundleLibrary instance;
    private List<PlaneBundle> cachedBundles = new List<PlaneBundle>();

    public static PlaneBundleLibrary Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load<PlaneBundleLibrary>(RESOURCE_PATH);
                instance.cachedBundles = new List<PlaneBundle>(instance.bundles);
                for (int i = 0; i < instance.cachedBundles.Count; i++)
                {
                    instance.cachedBundles[i].Initialize(i);
                }
            }

            return instance;
        }
    }

    /// <summary>
    /// Reads the static instance, so Instance must have been accessed first.
    /// </summary>
    public IEnumerable<PlaneBundle> Bundles { get { return instance.cachedBundles; } }
}
