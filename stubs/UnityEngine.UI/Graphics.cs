// Stand-in for Unity UI's graphics (UnityEngine.UI): Graphic, Image, RawImage, Text and the
// GraphicRaycaster. Drawing is the renderer's part, so these keep the values set on them.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        Material materialValue;

        public virtual Color color { get; set; } = Color.white;

        // With none set, a graphic draws with the UI's default material, as in the engine.
        public virtual Material material
        {
            get { return materialValue ?? (materialValue = new Material((Shader)null) { name = "Default UI Material" }); }
            set { materialValue = value; }
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        // The size of the texture in pixels.
        public void SetNativeSize()
        {
            if (texture != null)
                rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    // Input goes through no event system here: the raycaster is a switch the screens turn on and off.
    public class GraphicRaycaster : MonoBehaviour
    {
    }
}
