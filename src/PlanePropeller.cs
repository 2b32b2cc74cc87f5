/*
 * Spins a propeller every frame around one chosen local axis. Speed is read as turns per second.
 */
using UnityEngine;

public class PlanePropeller : MonoBehaviour
{
    [SerializeField]
    private Axis axis;

    private enum Axis
    {
        X,
        Y,
        Z,
    }

    public float Speed;

    private void Update()
    {
        // Z is the fallback axis, since the switch only changes X and Y.
        Vector3 rotateAxis = Vector3.forward;

        switch (axis)
        {
            case Axis.X: rotateAxis = Vector3.right; break;
            case Axis.Y: rotateAxis = Vector3.up; break;
        }

        // A Speed of 2 turns the propeller 720 degrees per second.
        transform.Rotate(rotateAxis, 360 * Speed * Time.deltaTime, Space.Self);
    }
}
