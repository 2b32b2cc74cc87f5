using UnityEngine;

/// <summary>
/// The kind of a plane, shown on plane select. Its group decides which planes the game suggests
/// after repeated fails on a level (Persistence.GetLevelFailLogPlaneSuggestion).
/// </summary>
[CreateAssetMenu(menuName = "PriteTix/Plane Type")]
public class PlaneType : ScriptableObject
{
    public enum TypeGroup
    {
        None,
        Agile,
        Allround,
        Filler,
        Speedy
    }

    [SerializeField] private LocalizedText title;
    [SerializeField] private TypeGroup group;

    public LocalizedText Title { get { return title; } }
    public TypeGroup Group { get { return group; } }

    /// <summary>
    /// Localization key of the offer text for a suggested plane of the group, for example
    /// "plane-offer-info-agile"; the text takes the plane's title as "plane".
    /// </summary>
    public static string GetPlaneOfferInfoKey(TypeGroup group)
    {
        return "plane-offer-info-" + group.ToString().ToLower();
    }
}
