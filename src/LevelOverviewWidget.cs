/*
 * A card that shows a level's picture, its one-based number in the theme's UI color, and its name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelOverviewWidget : MonoBehaviour
{
	[Header("References")]
	[SerializeField]
	private RawImage levelImg;

	[SerializeField]
	private TMP_Text indexText;

	[SerializeField]
	private TMP_Text nameText;

	public void Initialize(Level level, Texture2D levelPicture, float scaleFactor)
	{
		RectTransform rectTransform = GetComponent<RectTransform>();
		// Card size follows the picture's pixels: a 512-pixel picture at scale 0.5 gives 256
		// units.
		rectTransform.sizeDelta = new Vector2((float)levelPicture.width * scaleFactor, (float)levelPicture.height * scaleFactor);
		levelImg.texture = levelPicture;
		indexText.SetLocalizedText("#" + (level.GetIndexInPack() + 1));
		nameText.SetLocalizedText(level.name);
		indexText.color = level.GetTheme().UIColor;
	}
}
