/*
 * Shows one upgrade's small icon and keeps the upgrade it was initialized with, which the status
 * screen uses to match widgets to inventory entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeStatusWidget : MonoBehaviour
{
    #region Fields
    [SerializeField]
    private Image upgradeImage;
    #endregion //Fields
    #region Properties

    public Upgrade Upgrade { get; private set; }
    #endregion //Properties
    #region Methods

    public void Initialize(Upgrade upgrade)
    {
        Upgrade = upgrade;
        upgradeImage.sprite = upgrade.IconSmall;
    }
    #endregion //Methods
}
