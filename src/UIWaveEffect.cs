/*
 * Makes a UI element drift by Perlin noise around its starting anchored position and pulse its
 * uniform scale with a sine. Random start times and a jittered scale speed keep copies of the
 * effect out of step.
 */
using UnityEngine;

public class UIWaveEffect : MonoBehaviour
{
    [Header("Settings")]

    [SerializeField]
    private Vector2 amplitudes = new Vector2(15, 15);
    [SerializeField]
    private Vector2 speeds = new Vector2(1, 1);

    [Space]

    [SerializeField]
    private float scaleAmplitude = 0.6f;
    [SerializeField]
    private float scaleSpeed = 1f;
    [SerializeField]
    private float scaleSpeedRandomOffset = 0.1f;

    private RectTransform rectTransform;
    private Vector2 times;
    private Vector2 startPosition;

    private float scaleTime;
    private float startScale;

    private void Awake()
    {
        times = new Vector2(Random.Range(0.0f, 50.0f), Random.Range(0.0f, 50.0f));
        rectTransform = GetComponent<RectTransform>();
        startPosition = rectTransform.anchoredPosition;

        scaleTime = Random.Range(0.0f, 50.0f);
        // For example, a scaleSpeed of 1 with an offset of 0.1 becomes a value between 0.9 and
        // 1.1.
        scaleSpeed += Random.Range(-scaleSpeedRandomOffset, scaleSpeedRandomOffset);
        startScale = transform.localScale.x;
    }

    private void Update()
    {
        times += speeds * Time.deltaTime;
        UpdatePosition();

        scaleTime += scaleSpeed * Time.deltaTime;
        UpdateScale();
    }

    private void UpdatePosition()
    {
        var position = new Vector2();
        // Perlin output is about 0 to 1, so the drift goes only in the positive direction from the
        // start: 0.5 × 15 gives 7.5. The start position picks the noise row.
        position.x = Mathf.PerlinNoise(times.x, startPosition.x);
        position.y = Mathf.PerlinNoise(times.y, startPosition.y);

        position *= amplitudes;

        rectTransform.anchoredPosition = startPosition + position;
    }

    private void UpdateScale()
    {
        float sinValue = Mathf.Sin(scaleTime);

        // Only the x scale is taken as the base: a start of 1 with amplitude 0.6 pulses between
        // 0.4 and 1.6.
        transform.localScale = Vector3.one * (startScale + sinValue * scaleAmplitude);
    }
}
