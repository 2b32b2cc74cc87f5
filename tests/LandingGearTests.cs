/*
 * Checks that LandingGear.Hide(false) slides its visual up toward y = 0.6 at full scale, and
 * shrinks it to zero only when the slide ends.
 */
using UnityEngine;
using Xunit;

public class LandingGearTests : EngineTest
{
    [Fact]
    public void HideSlidesIntoTheVentAndShrinksOnlyAtTheEnd()
    {
        var go = new GameObject("gear");
        go.SetActive(false);
        var gear = go.AddComponent<LandingGear>();
        var visual = new GameObject("visual").transform;
        gear.Set("visual", visual);
        go.SetActive(true);

        gear.Hide(false);
        // At 0.2 s (10 frames of 0.02 s) the gear is mid-slide; by 0.42 s (21 frames) it is done.
        Engine.RunFrames(10, 0.02f);
        Assert.Equal(Vector3.one, visual.localScale);
        Assert.InRange(visual.localPosition.y, 0.1f, 0.59f);

        Engine.RunFrames(11, 0.02f);
        Assert.Equal(Vector3.zero, visual.localScale);
        Assert.Equal(new Vector3(0f, 0.6f, 0f), visual.localPosition);
    }
}
