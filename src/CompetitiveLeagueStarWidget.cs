/*
 * Is one star of a league's star rows, toggling its achieved visual and exposing its reveal
 * animation.
 */
using UnityEngine;

public class CompetitiveLeagueStarWidget : MonoBehaviour {
    [SerializeField] private GameObject achievedVisual;
    [SerializeField] private AnimatedWidget animatedWidget;

    public AnimatedWidget AnimatedWidget => animatedWidget;

    public void SetAchieved(bool achieved) {
        achievedVisual.SetActive(achieved);
    }
}
