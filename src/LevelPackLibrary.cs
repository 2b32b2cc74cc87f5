using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Level Pack Library", order = 200)]
public class LevelPackLibrary : ScriptableObject
{
    private const string RESOURCE_PATH = "Content/Levels/Production/LevelPackLibrary";

    [SerializeField] private List<LevelPack> packs;

    private static LevelPackLibrary instance;

    /// <summary>
    /// Loaded lazily from Resources on first access.
    /// </summary>
    public static LevelPackLibrary Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load<LevelPackLibrary>(RESOURCE_PATH);
            }

            return instance;
        }
    }

    /// <summary>
    /// In library order, which is the order of the pack select pages and of GetPackIndex.
    /// </summary>
    public List<LevelPack> Packs { get { return packs; } }
}
