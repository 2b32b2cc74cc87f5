/*
 * Holds one round widget per match round. Construct clones the template Competitive.ROUND_COUNT
 * times and destroys it, and Initialize then hands the run data to each clone. Before Construct
 * the list is empty, so Initialize does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class CompetitiveScoreboardWidget : MonoBehaviour
{
    #region Fields

    [SerializeField] CompetitiveRoundWidget roundWidgetTemplate;

    readonly List<CompetitiveRoundWidget> roundWidgets = new List<CompetitiveRoundWidget>();

    #endregion

    #region Methods

    public void Construct()
    {
        for (int i = 0; i < Competitive.ROUND_COUNT; i++)
        {
            CompetitiveRoundWidget widget = Instantiate(roundWidgetTemplate, roundWidgetTemplate.transform.parent);
            roundWidgets.Add(widget);
        }

        Destroy(roundWidgetTemplate.gameObject);
    }

    public void Initialize(CompetitiveRunData runData)
    {
        int firesInLevel = runData.LevelPrefab.GetFireCount();

        for (int i = 0; i < roundWidgets.Count; i++)
            roundWidgets[i].Initialize(runData, i, firesInLevel, i == runData.CurrentRoundIndex);
    }
    #endregion
}
