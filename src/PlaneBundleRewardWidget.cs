using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Shows bundle planes in the container matching the plane count.
/// </summary>
public class PlaneBundleRewardWidget : RewardWidget
{
    //-----
    // Fields

    // References
    [SerializeField] private List<GameObject> imageContainers = null;

    //-----
    // Methods
    public override void Initialize(IReward reward)
    {
        base.Initialize(reward);

        // Evalaute container in use

        PlaneBundle bundle = reward as PlaneBundle;
        List<Plane> planes = new List<Plane>(bundle.Planes);
        // The index equals the plane count, capped at the container count; for example, 2 planes
        // use container 2. When the count reaches the container count the last container is used.
        int containerIndex = Mathf.Min(planes.Count, imageContainers.Count - 1);

        // Set container in use

        GameObject imageContainer = imageContainers[containerIndex];
        Image[] images = imageContainers[containerIndex].GetComponentsInChildren<Image>();
        // Loops over up to containerIndex images, all below planes.Count, so only the first branch
        // runs.
        for (int i = 0; i < containerIndex; i++)
		{
            if (i < planes.Count)
            {
                images[i].sprite = planes[i].RewardSprite;
                images[i].gameObject.SetActive(true);
            }
            else
			{
                images[i].gameObject.SetActive(false);
            }
        }

        // Only the chosen container stays active.
        imageContainers.ForEach((x) => x.SetActive(x == imageContainer));
    }
}
