using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649   // Disable "this variable is never assigned to" warning because it's set by Unity's Editor.

/// <summary>
/// Sets the unique thumbnail of the assigned <see cref="HangarPlane"/> or <see cref="PlaneSkin"/> to the image.
/// For planes, the prefab's ThumbnailUIOffset and ThumbnailUIScale is automatically applied, so that the rendered
/// thumbnail in Unity appears correctly in the UI.
/// </summary>
public class PlaneThumbnailImage : MonoBehaviour {

    [SerializeField] private Image image;

    public Color Color {
        get { return image.color; }
        set { image.color = value; }
    }

    public void SetPlane(Plane plane, Sprite sprite)
    {
        image.sprite = sprite;

        transform.localScale = Vector3.one;

        Vector2 size = image.rectTransform.sizeDelta;
        // The offset is a fraction of the image size. An offset of (0.1, -0.2) on a 200x100 image
        // moves it by (20, -20).
        image.transform.localPosition = plane.ThumbnailUIOffset * size;
        transform.localScale = Vector3.one * plane.ThumbnailUIScale;
    }
}
