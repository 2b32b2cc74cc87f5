/*
 * Builds a level pack overview canvas. One scale ratio is chosen so the stacked level pictures fit
 * the grid, and the template widget is cloned once per picture. The pack title, production state,
 * 1-based index and hint are then filled in. It returns the Camera on the same object for the
 * caller to render.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Purchasing;

public class LevelPackOverviewMaker : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text isProductionText;
    [SerializeField] private TMP_Text packIndexText;
    [SerializeField] private TMP_Text packHintText;
    [SerializeField] private GameObject levelOverviewTemplate;
    [SerializeField] private VerticalLayoutGroup levelGrid;
    [SerializeField] private Image titleBackground;
    [SerializeField] private Image levelsBackground;

    private readonly bool maximizeOverviewSizes = true;

    public Camera SetupCanvasForPicture(LevelPack pack, List<Texture2D> pictures)
    {
        RectTransform levelGridRect = levelGrid.GetComponent<RectTransform>();

        // Calculate ratios
        float greatestPictureWidth = 0f;
        float picturesHeightSum = 0f;
        pictures.ForEach(picture => greatestPictureWidth = Mathf.Max(greatestPictureWidth, picture.width));
        pictures.ForEach(picture => picturesHeightSum += picture.height);

        // Apply resizing
        float availableWidth = 
            levelGridRect.sizeDelta.x - 
            levelGrid.padding.left - 
            levelGrid.padding.right;

        // Height left after the padding and the spacing between pictures; n pictures leave n - 1
        // gaps.
        float availableHeight =
            levelGridRect.sizeDelta.y -
            (levelGrid.spacing * (pictures.Count - 1) +
            levelGrid.padding.top +
            levelGrid.padding.bottom);

        float horizontalRatio = 1f;
        float verticalRatio = 1f;
        if (maximizeOverviewSizes == true)
        {
            // Scales up or down to fill the space exactly, e.g. an available width of 1000 over a
            // widest picture of 500 gives 2.
            horizontalRatio = availableWidth / greatestPictureWidth;
            verticalRatio = availableHeight / picturesHeightSum;
        }
        else
        {
            // Only shrinks: a ratio stays 1 when the pictures already fit on that axis.
            horizontalRatio = greatestPictureWidth > availableWidth ? availableWidth / greatestPictureWidth : 1f;
            verticalRatio = picturesHeightSum > availableHeight ? availableHeight / picturesHeightSum : 1f;
        }
        // The smaller ratio keeps every picture inside both limits, e.g. horizontal 2 and vertical
        // 1.5 give 1.5 for all pictures.
        float chosenRatio = Mathf.Min(verticalRatio, horizontalRatio);

        // Add pictures to level grid
        Transform parent = levelOverviewTemplate.transform.parent;
        for (int i = 0; i < pictures.Count; i ++)
        {
            LevelOverviewWidget newWidget = Instantiate(levelOverviewTemplate, parent).GetComponent<LevelOverviewWidget>();
            // Pictures are paired with pack.Levels by index, so the list must follow level order
            // and must not hold more pictures than the pack has levels.
            newWidget.Initialize(pack.Levels[i], pictures[i], chosenRatio);
        }

        // Hide template
        levelOverviewTemplate.SetActive(false);

        // Set title and description        
        TextMeshProHelper.SetLocalizedText(titleText, pack.name);
        TextMeshProHelper.SetLocalizedText(isProductionText, pack.IsInProduction == true ? "Production" : "Development");
        TextMeshProHelper.SetLocalizedText(packIndexText, "#" + (pack.GetPackIndex() + 1).ToString());
        TextMeshProHelper.SetLocalizedText(packHintText, RewardHelper.GetHint(pack));

        return base.GetComponent<Camera>();
    }
}
