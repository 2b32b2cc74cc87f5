using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cycles an image's color back and forth through a gradient, e.g. a skin's colors on its button.
/// It runs in unscaled time, so it keeps going in a paused game.
/// </summary>
public class ImageColorAnimation : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The image on this object when not set.")]
    [SerializeField] private Image image;

    [Header("Settings")]
    [SerializeField] private Gradient gradient;
    [SerializeField] private float cycleDuration = 2f;

    public void SetGradient(Gradient gradient)
    {
        this.gradient = gradient;
        UpdateColor();
    }

    private void Update()
    {
        UpdateColor();
    }

    /// <summary>
    /// One cycle goes from the gradient's start to its end and back.
    /// </summary>
    private void UpdateColor()
    {
        if (gradient == null)
        {
            return;
        }

        if (image == null)
        {
            image = GetComponent<Image>();
        }

        float time = cycleDuration > 0f ? Mathf.PingPong(Time.unscaledTime * 2f / cycleDuration, 1f) : 0f;
        image.color = gradient.Evaluate(time);
    }
}
