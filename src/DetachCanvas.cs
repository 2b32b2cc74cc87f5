using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Canvas above the screens that level pack and level visuals are moved to while they travel
/// between screens, with the spots they travel to and from.
/// </summary>
public class DetachCanvas : SingletonMonoBehaviour<DetachCanvas>
{
    [Header("Level Info")]
    [SerializeField] private Transform levelInfoLocator;
    [SerializeField] private Transform hiddenLevelLocator;
    [SerializeField] private Transform hiddenLevelVisualLocator;

    [Header("Level Select")]
    [SerializeField] private Transform hiddenLevelPackLocator;
    [SerializeField] private List<Transform> selectLevelLocators;

    public Transform LevelInfoLocator => levelInfoLocator;
    public Transform HiddenLevelLocator => hiddenLevelLocator;
    public Transform HiddenLevelVisualLocator => hiddenLevelVisualLocator;
    public Transform HiddenLevelPackLocator => hiddenLevelPackLocator;

    /// <summary>
    /// The spot of each level of a pack on the level select screen, by its index in the pack.
    /// </summary>
    public List<Transform> SelectLevelLocators => selectLevelLocators;
}
