/*
 * Fills a survival stage overview canvas and renders it to a texture. SetupOverviewCanvas writes
 * the stage name and 1-based index and shows the stage picture at its own aspect ratio. It lists
 * the continue behaviour, the other behaviours, and the title of each landmark spawner in the
 * start part and content prefabs. TakePicture renders the object's own camera at 50 pixels per
 * unit. GetStageImageWidthRatio returns the width-to-height ratio stored during setup.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class SurvivalStageOverviewMaker : MonoBehaviour
{
    private const int LEVEL_PACK_PIXELS_PER_UNIT = 50;

    [Header("References")]
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text stageIndexText;
    [SerializeField] private TMP_Text continueBehaviourText;
    [SerializeField] private TMP_Text otherBehaviourTitle;
    [SerializeField] private GameObject behaviourTextTemplate;
    [SerializeField] private AspectRatioFitter stageImageRatioFitter;
    [SerializeField] private RawImage stageImage;
    [SerializeField] private Image titleBackground;
    [SerializeField] private Image stageBackground;
    [SerializeField] private CanvasGroup startPartGroup;
    [SerializeField] private TMP_Text landmarkTitle;
    [SerializeField] private GameObject landmarkTemplate;

    #region POPULATION

    public void SetupOverviewCanvas(SurvivalStage stage, Texture2D picture, int stageIndex)
    {
        // Text
        TextMeshProHelper.SetLocalizedText(titleText, stage.name);
        TextMeshProHelper.SetLocalizedText(stageIndexText, "#" + (stageIndex + 1).ToString());

        // Image
        stageImage.texture = picture;
        stageImage.SetNativeSize(); // Set to original size
        // Width over height, e.g. a 600 by 200 picture gives 3; GetStageImageWidthRatio returns
        // this value later.
        stageImageRatioFitter.aspectRatio = (float)picture.width / picture.height; // Adapt ratio

        // Behaviours
        string continueBehaviour = string.Empty;
        List<string> behaviours = new List<string>();

        if (stage.ContinueBehaviourType != null)
        {
            continueBehaviour = stage.ContinueBehaviourType.Name;
        }
        else
        {
            // A stage with no continue behaviour type is labeled Endless.
            continueBehaviour = "Endless";
        }
            
        // Behaviours are built only long enough to read their type names, and are cleared again
        // right after.
        stage.ConstructBehaviours();
        foreach (SurvivalStageBehaviour behaviour in stage.Behaviours)
        {
            behaviours.Add(behaviour.GetType().Name);
        }
        stage.ClearBehaviours();

        TextMeshProHelper.SetLocalizedText(continueBehaviourText, "Continue: " + continueBehaviour);

        Transform parent = behaviourTextTemplate.transform.parent;
        for (int i = 0; i < behaviours.Count; i ++)
        {
            TMP_Text newBehaviourText = Instantiate(behaviourTextTemplate, parent).GetComponent<TMP_Text>();
            TextMeshProHelper.SetLocalizedText(newBehaviourText, "- " + behaviours[i]);
        }
        // The behaviours heading shows only when at least one behaviour is listed.
        otherBehaviourTitle.enabled = behaviours.Count > 0;
        // The template is hidden only after cloning, because clones copy its active state.
        behaviourTextTemplate.SetActive(false);

        // Landmarks
        startPartGroup.alpha = (stage.StartPartPrefab != null) ? 1 : 0;
        List<string> landmarkTexts = new List<string>();
        // Start part landmarks are listed first. The start part block above is faded to alpha 0
        // when the stage has no start part prefab.
        if (stage.StartPartPrefab != null)
        {
            List<LandmarkSpawner> spawnerStartPart = stage.StartPartPrefab.GetComponentsInChildren<LandmarkSpawner>().ToList();
            // Each spawner adds its own title, so a landmark placed by several spawners is listed
            // several times.
            spawnerStartPart.ForEach(x => landmarkTexts.Add(x.GetPrefab().GetComponent<Landmark>().Title.Translation));
        }
        foreach (SurvivalPart contentPrefab in stage.ContentPrefabs)
        {
            List<LandmarkSpawner> spawnerContent = contentPrefab.GetComponentsInChildren<LandmarkSpawner>().ToList();
            spawnerContent.ForEach(x => landmarkTexts.Add(x.GetPrefab().GetComponent<Landmark>().Title.Translation));

        }

        if (landmarkTexts.Count > 0)
        {
            parent = landmarkTemplate.transform.parent;
            foreach (string landmarkText in landmarkTexts)
            {
                TMP_Text newLandmarkText = Instantiate(landmarkTemplate, parent).GetComponent<TMP_Text>();
                TextMeshProHelper.SetLocalizedText(newLandmarkText, "- " + landmarkText);
            }
        }
        else
        {
            landmarkTitle.fontStyle = FontStyles.Italic;
            TextMeshProHelper.SetLocalizedText(landmarkTitle, "No landmarks in this survival stage");
        }

        landmarkTemplate.SetActive(false);
    }

    #endregion POPULATION

    public Texture2D TakePicture()
    {
        Camera camera = GetComponent<Camera>();
        float height = camera.orthographicSize * 2f;
        float aspect = camera.aspect;
        // camera.aspect covers only the viewport, so dividing by the viewport's width fraction
        // gives the full canvas width. For example, size 10, aspect 1.5 and rect width 0.5 give
        // height 20, width 60 and a 3000 by 1000 picture.
        float canvasWidth = aspect * height / camera.rect.width;

        int width = Mathf.RoundToInt(canvasWidth * LEVEL_PACK_PIXELS_PER_UNIT);
        int rawHeight = Mathf.RoundToInt(height * LEVEL_PACK_PIXELS_PER_UNIT);

        return CameraHelper.TakePicture(camera, width, rawHeight);
    }

    public float GetStageImageWidthRatio()
    {
        return stageImageRatioFitter.aspectRatio;
    }
}
