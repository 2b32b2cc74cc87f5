/*
 * Checks HintWidget fading on its CanvasGroup. Hide fades the alpha out and deactivates the object
 * only once the fade completes, and a Show during that fade keeps the object active and brings it
 * back to full alpha.
 */
using UnityEngine;
using Xunit;

public class HintWidgetTests : EngineTest
{
    [Fact]
    public void HideFadesOutThenDeactivatesOnComplete()
    {
        var hint = Make<HintWidget>("hint");
        var group = hint.GetComponent<CanvasGroup>();
        hint.Show();
        Engine.RunFrames(20, 0.02f);
        Assert.Equal(1f, group.alpha);

        hint.Hide();
        // After 0.2 s the fade is partway and the object is still active; by 0.32 s (six more
        // frames) it has finished and switched off.
        Engine.RunFrames(10, 0.02f);
        Assert.True(hint.gameObject.activeSelf);
        Assert.InRange(group.alpha, 0.01f, 0.99f);

        Engine.RunFrames(6, 0.02f);
        Assert.False(hint.gameObject.activeSelf);
        Assert.Equal(0f, group.alpha);
    }

    [Fact]
    public void ShowDuringFadeOutCancelsTheDeactivation()
    {
        var hint = Make<HintWidget>("hint");
        hint.Show(instant: true);
        hint.Hide();
        // Five frames (0.1 s) into the fade-out, before it can finish.
        Engine.RunFrames(5, 0.02f);

        hint.Show();
        Engine.RunFrames(30, 0.02f);

        Assert.True(hint.gameObject.activeSelf);
        Assert.Equal(1f, hint.GetComponent<CanvasGroup>().alpha);
    }
}
