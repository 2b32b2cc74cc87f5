using UnityEngine;

/// <summary>
/// The thumbnail of the plane and skin a leaderboard entry was flown with.
/// </summary>
public class LeaderboardPlaneIcon : MonoBehaviour
{
    [SerializeField] private PlaneThumbnailImage planeImage;

    /// <summary>
    /// An unknown skin shows the plane's default skin; an unknown plane, e.g. one removed from the
    /// game, hides the icon.
    /// </summary>
    public void Set(int planeId, int skinId)
    {
        Plane plane = Plane.Load(planeId);

        planeImage.gameObject.SetActive(plane != null);

        if (plane == null)
        {
            return;
        }

        PlaneSkin skin = plane.GetSkin(skinId) ?? plane.GetSkin((string)null);

        planeImage.SetPlane(plane, skin == null ? null : skin.Thumbnail);
    }
}
