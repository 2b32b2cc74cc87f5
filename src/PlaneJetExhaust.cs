/*
 * Opens a jet exhaust part by rotating it around z in step with an acceleration factor, with a
 * sine wobble added on top. SetAccelerationFactor stores a target; each Update eases the open
 * factor toward it and moves a wave phase forward. The wobble is scaled by the open factor too, so
 * a closed exhaust stays still.
 */
using UnityEngine;

public class PlaneJetExhaust : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    private float maxRotation = -18;
    [SerializeField]
    private float speed = 3;
    [SerializeField]
    private float openWaveAmplitude = 3;
    [SerializeField]
    private float openWaveDurationMin = 0.2f;
    [SerializeField]
    private float openWaveDurationMax = 0.3f;

    private float targetOpenFactor;
    private float currentOpenFactor;

    private Vector3 startEuler;

    private float waveTime;
    private float waveDuration;

    public void SetAccelerationFactor(float accelerationFactor)
    {
        targetOpenFactor = accelerationFactor;
    }

    private void Awake()
    {
        startEuler = transform.eulerAngles;

        // A random starting phase keeps several exhausts from wobbling in step.
        waveTime = UnityEngine.Random.value * openWaveDurationMin;
        waveDuration = UnityEngine.Random.Range(openWaveDurationMin, openWaveDurationMax);
    }

    private void Update()
    {
        // waveTime counts wave cycles, since each one lasts waveDuration seconds.
        waveTime += Time.deltaTime / waveDuration;

        currentOpenFactor = Mathf.MoveTowards(currentOpenFactor, targetOpenFactor, speed * Time.deltaTime);

        // At full open with the defaults the angle swings between -21 and -15 degrees; at zero
        // open it is 0.
        float rotation = currentOpenFactor * (maxRotation + openWaveAmplitude * Mathf.Sin(waveTime * Mathf.PI * 2));
        transform.localRotation = Quaternion.Euler(startEuler.x, startEuler.y, startEuler.z + rotation);
    }
}
