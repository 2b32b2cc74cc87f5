/*
 * Rotates the object locally about each axis with its own sine wave. Amplitude is in degrees, and
 * offset is added to age before scaling by speed, so it shifts time.
 */
using UnityEngine;

public class Swinger : MonoBehaviour
{
    [SerializeField]
    private Vector3 amplitude;
    [SerializeField]
    private Vector3 speed;
    [SerializeField]
    private Vector3 offset;

    private float age = 0.0f;

    private void Update()
    {
        age += Time.deltaTime;

        var rotation = new Vector3(
            amplitude.x * Mathf.Sin(speed.x * (age + offset.x)),
            amplitude.y * Mathf.Sin(speed.y * (age + offset.y)),
            amplitude.z * Mathf.Sin(speed.z * (age + offset.z))
        );

        transform.localRotation = Quaternion.Euler(rotation);
    }
}
