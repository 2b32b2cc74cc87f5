/*
 * Shows a fuel price label and hides it when fuel is unlimited or the price is zero. The check
 * runs again on SetAmount and on each enable.
 */
using TMPro;
using UnityEngine;

public class FuelPriceContainer : MonoBehaviour
{
    #region Fields
    [SerializeField]
    private GameObject visual;
    [SerializeField]
    private TextMeshProUGUI priceText;

    /// <summary>
    /// -1 means no price has been set yet; since it is not zero, the visual shows until SetAmount
    /// says otherwise.
    /// </summary>
    private int fuelPrice = -1;
    #endregion //Fields
    #region Methods

    public void SetAmount(int fuelPrice)
    {
        this.fuelPrice = fuelPrice;

        TextMeshProHelper.SetLocalizedText(priceText, fuelPrice.ToString());

        UpdateVisibility();
    }

    private void OnEnable()
    {
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        visual.SetActive(!Monetization.Instance.HasUnlimitedFuel() && fuelPrice != 0);
    }
    #endregion //Methods
}
