/*
 * Tilts a plane part around its local z axis to follow a steering factor. SetSteeringFactor only
 * stores a target; each Update moves the current factor toward it at a capped rate and turns that
 * into a roll on top of the starting x and y angles.
 */
using UnityEngine;

public class PlaneFlipflop : MonoBehaviour
{
    [SerializeField]
    private bool invertBehaviour;
    [SerializeField]
    private float maxRotation = 35;
    [SerializeField]
    private float speed = 3;

    private float targetSteeringFactor;
    private float currentSteeringFactor;

    private Vector3 startEuler;

    public void SetSteeringFactor(float steeringFactor)
    {
        targetSteeringFactor = steeringFactor;
    }

    private void Awake()
    {
        startEuler = transform.localEulerAngles;
    }

    private void Update()
    {
        // The factor changes by at most speed per second; with speed 3, going from 0 to 1 takes a
        // third of a second.
        currentSteeringFactor = Mathf.MoveTowards(currentSteeringFactor, targetSteeringFactor, speed * Time.deltaTime);

        // By default the roll is opposite to the factor: 0.5 with maxRotation 35 gives -17.5
        // degrees, and invertBehaviour flips the sign.
        float rotation = (invertBehaviour ? currentSteeringFactor : -currentSteeringFactor) * maxRotation;
        transform.localRotation = Quaternion.Euler(startEuler.x, startEuler.y, rotation);
    }
}
