/*
 * Fills its own TextMeshPro label once, in Awake, with either the level or the survival fuel cost,
 * chosen by the serialized price type.
 */
using TMPro;
using System;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class FuelPriceText : MonoBehaviour
{
    #region Fields
    [SerializeField]
    private Type priceType;

    [Serializable]
    private enum Type
    {
        Level,
        Survival
    }
    #endregion //Fields
    #region Methods

    private void Awake()
    {
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
        int price = 0;

        // The cost is read only here, so later changes to it are not shown on this label.
        switch(priceType)
        {
            case Type.Level:
                price = Monetization.Instance.LevelFuelCost;
                break;
            case Type.Survival:
                price = Monetization.Instance.SurvivalFuelCost;
                break;
        }

        TextMeshProHelper.SetLocalizedText(text, price.ToString());
    }
    #endregion //Methods
}
