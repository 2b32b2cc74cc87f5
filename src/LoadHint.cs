/*
 * A loading-screen hint asset with a category, localized text, a requirement that must pass for it
 * to show, and an optional requirement that hides it once it passes.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Load Hint", order = 400)]
public class LoadHint : ScriptableObject
{
    [Header("General")]
    [SerializeField, AssetDropdown("Content/LoadHints/Categories")]
    public LoadHintCategory Category;
    [SerializeField]
    public LocalizedText Content;

    [Header("Show")]
    [SerializeField]
    public RewardRequirement ShowRequirement;

    [Header("Hide")]
    [SerializeField]
    public bool HasHideRequirement;
    [SerializeField]
    public RewardRequirement HideRequirement;
}
