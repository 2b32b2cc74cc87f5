/*
 * Shows the object for the current time medal plus the shared medal objects, and skips repeat
 * calls for an unchanged medal.
 */
using UnityEngine;

public class TimeMedalWidget : MonoBehaviour
{
    [SerializeField] private GameObject goldMedal;
    [SerializeField] private GameObject silverMedal;
    [SerializeField] private GameObject bronzeMedal;
    [SerializeField] private GameObject[] anyMedal;
    
    private bool isSet;

    public TimeMedal Medal { get; private set; }
    
    public void SetMedal(TimeMedal medal, bool forceUpdate = false)
    {
        // isSet makes the first call apply even when medal equals the property's default value,
        // and forceUpdate overrides the skip.
        if (Medal == medal && isSet && !forceUpdate)
        {
            return;
        }
        
        Medal = medal;

        isSet = true;
        
        goldMedal.SetActive(medal == TimeMedal.Gold);
        silverMedal.SetActive(medal == TimeMedal.Silver);
        bronzeMedal.SetActive(medal == TimeMedal.Bronze);

        foreach (var m in anyMedal)
        {
            // Shared objects show for any medal at or below Bronze in enum order.
            m.SetActive(medal <= TimeMedal.Bronze);
        }
    }
}
