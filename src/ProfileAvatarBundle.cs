using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityToolbag;

/// <summary>
/// Represents a weekly bundle of avatars and providers helper methods for accessing the current provider.
/// </summary>
[CreateAssetMenu(menuName = "PriteTix/Profile Avatar Bundle", order = 200)]
public class ProfileAvatarBundle : ScriptableObject, IOrderedAsset
{
    [Header("Resources")]
    [SerializeField]
    [Reorderable]
    private List<ProfileAvatar> avatars;

    private static List<ProfileAvatarBundle> loadedResources;

    [SerializeField]
    [HideInInspector]
    private int assetOrderIndex;

    /// <summary>
    /// Retrieves all the avatars that belong to this bundle.
    /// </summary>
    public IEnumerable<ProfileAvatar> Avatars
    {
        get => avatars;
    }

    public int AssetOrderIndex
    {
        get => assetOrderIndex;
        set => assetOrderIndex = value;
    }

    private static DateTime StartDateTime
    {
        // The offer cycle restarts every 1 January in local time, so bundle order resets each
        // year.
        get => new DateTime(DateTime.Now.Year,1,1);
    }

    /// <summary>
    /// Retrieves the current avatar bundle ordering it by the asset order index.
    /// </summary>
    public static ProfileAvatarBundle GetCurrentBundle()
    {
        int i = GetCurrentBundleIndex();
        if (loadedResources == null)
        {
            loadedResources = Resources.LoadAll<ProfileAvatarBundle>("Content/Profile/AvatarBundles").ToList();
            loadedResources.Sort((x,y) => x.assetOrderIndex.CompareTo(y.assetOrderIndex));
        }

        // Wraps with modulo, e.g. with 3 bundles, index 4 picks bundle 1; throws if no bundles
        // exist.
        return loadedResources[i % loadedResources.Count];
    }

    /// <summary>
    /// Retrieves the amount of seconds left in the current avatar bundle.
    /// </summary>
    public static double GetSecondsLeftInCurrentBundle()
    {
        double totalDays = GetTotalDays();
        double x = (Monetization.Instance.AvatarBundleOfferDaysDuration * 24.0d * 60 * 60);
        // Operators run left to right, so the modulo happens first and the result becomes seconds,
        // e.g. 7-day offers on day 10.5 give 3.5 days elapsed, leaving 3.5 days.
        double fD = totalDays % Monetization.Instance.AvatarBundleOfferDaysDuration * 24.0d * 60d * 60d;
        double md = x - fD;
        return md;
    }
    

    private static int GetCurrentBundleIndex()
    {
        // Whole offer periods since the start of the year, e.g. day 15 with 7-day offers gives
        // index 2.
        return Mathf.FloorToInt((float) (GetTotalDays() / Monetization.Instance.AvatarBundleOfferDaysDuration));
    }

    private static double GetTotalDays()
    {
        // Adds the debug offset so the clock can be shifted; uses local time.
        return DateTime.Now.AddSeconds(Persistence.DebugDateTimeSecondsOffset).Subtract(StartDateTime).TotalDays;
    }
}
