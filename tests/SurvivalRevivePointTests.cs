/*
 * Checks SurvivalRevivePoint.GetLeftMostInstance, which chooses among the enabled points to the
 * right of an anchor.
 */
using UnityEngine;
using Xunit;

public class SurvivalRevivePointTests : EngineTest
{
    static SurvivalRevivePoint At(float x)
    {
        var point = Make<SurvivalRevivePoint>("revive " + x);
        point.transform.position = new Vector3(x, 0f, 0f);
        return point;
    }

    [Fact]
    public void LeftMostEnabledPointFarEnoughFromTheAnchorIsChosen()
    {
        // This point at 130 is expected to be passed over as too close to the anchor at 100.
        At(130f);
        var left = At(150f);
        var right = At(200f);

        Assert.Same(left, SurvivalRevivePoint.GetLeftMostInstance(new Vector2(100f, 0f)));

        // The object is toggled off and on, then the component is disabled, so that the point is
        // skipped while its object stays active.
        left.gameObject.SetActive(false);
        left.gameObject.SetActive(true);
        left.enabled = false;
        Assert.Same(right, SurvivalRevivePoint.GetLeftMostInstance(new Vector2(100f, 0f)));
    }
}
