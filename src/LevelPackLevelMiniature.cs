/*
 * Picks the status sprite for a level's miniature from a fixed index layout. Locked levels use 0.
 * Unlocked levels map stars to 1–4 while time trials are locked, and medals to 5–8 once they are
 * unlocked. Initialize must run before UpdateStatus, because the index is read from the stored
 * level. An index outside the sprite array is logged and falls back to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelPackLevelMiniature : MonoBehaviour
{
    [SerializeField]
    private Sprite[] statusSprites = null;

    [Header("References")]
    [SerializeField]
    private Image image = null;

    private Level levelPrefab;

    public void Initialize(Level levelPrefab)
    {
        this.levelPrefab = levelPrefab;
    }

    public void UpdateStatus(bool isTimeTrialsUnlocked)
    {
        int statusIndex = GetStatusIndex(isTimeTrialsUnlocked);
        // Guards against an index beyond the array, for example a star count above 3 or a sprite
        // array shorter than nine entries.
        if (statusIndex < 0 || statusIndex >= statusSprites.Length)
        {
            Debug.LogError($"Can't find correct level miniature status sprite of level '{levelPrefab.name}' in pack '{levelPrefab.Pack.name}'.", this);
            statusIndex = 0;
        }

        image.sprite = statusSprites[statusIndex];
    }

    private int GetStatusIndex(bool isTimeTrialsUnlocked)
    {
        if (!levelPrefab.Pack.IsLevelUnlocked(levelPrefab))
		{
            // Status sprites:
            // 0 = Locked
            return 0;
		}

        // 1 = Default
        // 2 = 1 / 3 Star(s)
        // 3 = 2 / 3 Star(s)
        // 4 = 3 / 3 Star(s)
        int statusIndex = 1;

        if (!isTimeTrialsUnlocked)
		{
            int achievedStarCount = Persistence.GetLevelAchievedStarCount(levelPrefab.Key);
            // For example, a level with 2 achieved stars gives 1 + 2 = 3.
            return statusIndex + achievedStarCount;
        }

        // 5 = Default
        // 6 = Bronze
        // 7 = Silver
        // 8 = Gold
        statusIndex += 4;
        // The base is now 5; Bronze, Silver and Gold add 1, 2 or 3, so Silver gives 7, and any
        // other medal value stays at 5.
        TimeMedal timeMedal = levelPrefab.GetPersistenceTimeMedal(true);
        switch (timeMedal)
		{
            case TimeMedal.Bronze:
                statusIndex++;
                break;
            case TimeMedal.Silver:
                statusIndex += 2;
                break;
            case TimeMedal.Gold:
                statusIndex += 3;
                break;
		}
        return statusIndex;
    }
}
