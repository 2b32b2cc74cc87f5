using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One score star of a level: lit when achieved, empty otherwise.
/// </summary>
public class ScoreStarWidget : MonoBehaviour
{
    [SerializeField] private List<GameObject> achievedVisuals;
    [SerializeField] private List<GameObject> notAchievedVisuals;

    public void SetAchieved(bool achieved)
    {
        achievedVisuals.ForEach(x => x.SetActive(achieved));
        notAchievedVisuals.ForEach(x => x.SetActive(!achieved));
    }
}
