/*
 * Asset holding three animation curves named edge, clay and ground, creatable from the asset menu.
 * GetDefault loads the Standard asset from Resources on first use and caches it in a static field,
 * loading again only while that field is null.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Water Curve", order = 100)]
public class WaterCurve : ScriptableObject
{
    [SerializeField]
    public AnimationCurve EdgeWaterCurve;

    [SerializeField]
    public AnimationCurve ClayWaterCurve;

    [SerializeField]
    public AnimationCurve GroundWaterCurve;

    private static WaterCurve defaultCurve;

    public static WaterCurve GetDefault()
    {
        if (defaultCurve == null)
        {
            defaultCurve = Resources.Load<WaterCurve>("Creation/Other/WaterCurves/Standard");
        }

        return defaultCurve;
    }
}
