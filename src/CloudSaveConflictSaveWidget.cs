/*
 * Displays one save's metadata (device, timestamp, coins, level and unlocked planes) and raises
 * OnClicked when its button is pressed. Setup can be called again with new metadata, because the
 * click listener is bound only once, in Start.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CloudSaveConflictSaveWidget : MonoBehaviour
{
#region Inspector

    [SerializeField]
    private Button button = null;

    [SerializeField]
    private TextMeshProUGUI deviceText = null;

    [SerializeField]
    private TextMeshProUGUI dateText = null;

    [SerializeField]
    private TextMeshProUGUI coinsText = null;

    [SerializeField]
    private TextMeshProUGUI levelText = null;

    [SerializeField]
    private TextMeshProUGUI planesText = null;

#endregion

#region Public Events

    public Action OnClicked;

#endregion

#region Unity Callbacks

    private void Start()
    {
        button.onClick.AddListener(OnButtonClicked);
    }

#endregion

#region Public Methods

    public void Setup(SaveObject.Meta metadata)
    {
        TextMeshProHelper.SetLocalizedText(deviceText, metadata.DeviceName);
        TextMeshProHelper.SetLocalizedText(dateText, metadata.TimestampDateTime.ToString());
        TextMeshProHelper.SetLocalizedText(coinsText, metadata.Coins.ToString());
        // The level number is placed into the localized "cloudsave-conflict-level" text through
        // its "level" parameter.
        TextMeshProHelper.SetLocalizedText(levelText, Localization.GetTranslation("cloudsave-conflict-level", "level", metadata.Level));
        TextMeshProHelper.SetLocalizedText(planesText, metadata.UnlockedPlanes.ToString());

        // A timestamp before 1970 counts as invalid and the date label is hidden; a default
        // DateTime, year 1, fails this check. The text was still set above, it just isn't shown.
        bool isTimestampValid = metadata.TimestampDateTime.Year > 1969;
        dateText.gameObject.SetActive(isTimestampValid);
    }

#endregion

#region Private Methods

    private void OnButtonClicked()
    {
        OnClicked?.Invoke();
    }

#endregion
}
