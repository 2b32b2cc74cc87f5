/*
 * Bobs and rolls the object in place from two looping curves keyed on time since level load. Each
 * curve's value is shifted and doubled, so 0 maps to minus the amplitude, 0.5 to rest and 1 to the
 * full amplitude; with a duration of 2, a curve repeats every two seconds.
 */
using UnityEngine;

public class PlaneDummyAnimation : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private AnimationCurve verticalAnimationCurve;
    [SerializeField] private float verticalAnimationAmplitude;
    [SerializeField] private float verticalAnimationDuration;

    [SerializeField] private AnimationCurve rollAnimationCurve;
    [SerializeField] private float rollAnimationAmplitude;
    [SerializeField] private float rollAnimationDuration;
    
    private void Update()
    {
        transform.localPosition = (Vector3.up
              * (-0.5f + verticalAnimationCurve.Evaluate(Time.timeSinceLevelLoad / verticalAnimationDuration % 1f)) * 2f 
            * verticalAnimationAmplitude);
        transform.localRotation = Quaternion.Euler((-0.5f + rollAnimationCurve.Evaluate(Time.timeSinceLevelLoad / rollAnimationDuration % 1f)) * 2f 
                                      * rollAnimationAmplitude, 0f, 0f);
    }
}
