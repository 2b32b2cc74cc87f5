/*
 * Builds the version label once, on Awake. It starts from the game's build version, adds an
 * optional test suffix, then a fixed build tag, and adds a dev marker in debug builds.
 */
using TMPro;
using UnityEngine;

public class BuildVersionText : MonoBehaviour
{
    #region Fields
    [SerializeField]
    private TextMeshProUGUI text;

    #endregion //Fields
    #region Methods
    private void Awake()
    {
        string versionStr = Game.Instance.BuildVersion;
        string abTestStr = CreateABTestString();
        // The suffix is joined with a dot only when it is non-empty, so version "1.2" becomes "1.2
        // #73", with " dev" added in debug builds.
        if(!string.IsNullOrEmpty(abTestStr))
        {
            versionStr += "." + abTestStr;
        }

        versionStr += " #" + 73;

        if(PriteTixBuildParameters.DEBUG_BUILD)
        {
            versionStr += " dev";
        }

        TextMeshProHelper.SetLocalizedText(text, versionStr);
    }

    private string CreateABTestString()
    {
        return string.Empty;
    }
    #endregion //Methods
}
