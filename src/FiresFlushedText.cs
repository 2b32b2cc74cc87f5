/*
 * Shows how many fires in a list are flushed, as "flushed/total". It recounts every frame from the
 * list that SetFires stored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class FiresFlushedText : MonoBehaviour
{
    #region Private Fields

    private Text text;

    private List<Fire> fires;
    
    #endregion //Private Fields

    #region Public Methods

    public void SetFires(List<Fire> fires)
    {
        this.fires = fires;
        UpdateText();
    }
    
    #endregion //Public Methods

    #region Private Methods

    private void Update()
    {
        UpdateText();
    }

    private void UpdateText()
    {
        int firesFlushed = 0;
        // Counts the IsFlushed entries, so 2 flushed out of 5 shows "2/5".
        fires.ForEach(x => firesFlushed += x.IsFlushed ? 1 : 0);
        GetText().text = firesFlushed + "/" + fires.Count;
    }

    private Text GetText()
    {
        // The Text component is fetched on first use and then kept; RequireComponent makes sure
        // one exists.
        if(!text)
        {
            text = GetComponent<Text>();
        }
        return text;
    }
    
    #endregion //Private Methods
}
