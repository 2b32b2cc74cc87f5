/*
 * A map icon for one theme's area, with three states that each set a colour and sprite. Initialize
 * must run before SetState, because the Unvisited and Visited states read Theme. When not instant,
 * SetState waits half of SurvivalMapScreen's ShowAreaActivateDuration, then punches the scale for
 * 30% of it, playing the sound and swapping the image as the punch starts. With a duration of 2 s,
 * that is a 1 s delay and a 0.6 s punch.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SurvivalAreaWidget : MonoBehaviour
{
	public enum State
	{
		Undiscovered, Unvisited, Visited
	}

	[Header("Resources")]
	[SerializeField]
	private Sprite missingSprite;
	[SerializeField, AssetDropdown("Audio/SFX/UI/Animation", typeof(AudioSource), true)]
	private AudioSource showAreaSound;

	[Header("References")]
	[SerializeField]
	private Image image;
	[Header("Settings")]
	[SerializeField]
	private Color undiscoveredColor;
	[SerializeField]
	private Color unvisitedColor;
	[SerializeField]
	private Color visitedColor;
	
	public Theme Theme { get; private set; }

	public void Initialize(Theme theme)
	{
		Theme = theme;
		image.sprite = theme.SurvivalMapIconInactive;
	}

	public void SetState(State state, bool instant = true)
	{
		// Kills any pending punch so an earlier animated call cannot swap the image later; the
		// scale is reset in case the killed punch left it enlarged.
		transform.DOKill();

		System.Action updateImage = () => {

			switch(state)
			{
				case SurvivalAreaWidget.State.Undiscovered:
					image.color = undiscoveredColor;
					image.sprite = missingSprite;
					break;
				case SurvivalAreaWidget.State.Unvisited:
					image.color = unvisitedColor;
					image.sprite = Theme.SurvivalMapIconInactive;
					break;
				case SurvivalAreaWidget.State.Visited:
					image.color = visitedColor;
					image.sprite = Theme.SurvivalMapIconActive;
					break;
			}
		};

		transform.localScale = Vector3.one;

		if(instant)
		{
			updateImage();
		}
		else
		{
			transform.DOPunchScale(Vector3.one * 0.2f, SurvivalMapScreen.Instance.ShowAreaActivateDuration * 0.3f, 5, 1f).SetDelay(SurvivalMapScreen.Instance.ShowAreaActivateDuration * 0.5f).OnStart(() => {

				Audio.PlaySound(showAreaSound);

				updateImage();

			});
		}
	}
}
