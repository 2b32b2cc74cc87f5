/*
 * Keeps one status widget for each upgrade in the current run's upgrade inventory, refreshed
 * whenever the screen is shown. UpdateStatus first destroys widgets whose upgrade is gone. It then
 * clones the template for each upgrade that has no widget yet, leaving existing widgets in place.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeStatusScreen : AbstractScreen<UpgradeStatusScreen>
{
    #region Fields

    [SerializeField]
    private UpgradeStatusWidget upgradeStatusWidgetTemplate;

    private readonly List<UpgradeStatusWidget> widgets = new List<UpgradeStatusWidget>();
    #endregion //Fields
    #region Methods

    public void UpdateStatus()
    {
        //Remove widgets whose upgrade is no longer in the inventory.
        for (int i = widgets.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards so RemoveAt does not shift widgets that are still to be
            // checked.
            UpgradeStatusWidget widget = widgets[i];

            bool found = false;
            foreach (Upgrade upgrade in LevelRunData.Instance.UpgradeInventory.Upgrades)
            {
                if (widget.Upgrade == upgrade)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Destroy(widget.gameObject);
                widgets.RemoveAt(i);
            }
        }

        // The template is active only while cloning, so new clones start active while the template
        // itself stays hidden.
        upgradeStatusWidgetTemplate.gameObject.SetActive(true);

        foreach (Upgrade upgrade in LevelRunData.Instance.UpgradeInventory.Upgrades)
        {
            // Upgrades are matched with ==, so an upgrade listed twice still gets a single widget.
            if (widgets.Find(x => x.Upgrade == upgrade) != null)
            {
                continue;
            }

            //No widget yet for this upgrade. Create it.
            UpgradeStatusWidget widget = Instantiate(upgradeStatusWidgetTemplate, upgradeStatusWidgetTemplate.transform.parent);
            widget.Initialize(upgrade);
            widgets.Add(widget);
        }

        upgradeStatusWidgetTemplate.gameObject.SetActive(false);
    }

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        base.gameObject.SetActive(true);

        UpdateStatus();
    }

    protected override void OnHide()
    {
        base.gameObject.SetActive(false);
    }
    #endregion //Methods
}
