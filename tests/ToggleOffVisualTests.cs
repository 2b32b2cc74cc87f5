/*
 * Checks that ToggleOffVisual keeps its visual active exactly while the toggle is off.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ToggleOffVisualTests : EngineTest
{
    [Fact]
    public void VisualShowsOnlyWhileTheToggleIsOff()
    {
        var go = new GameObject("toggle");
        // Inactive so that both references are set before the component wakes.
        go.SetActive(false);
        var toggle = go.AddComponent<Toggle>();
        var offVisual = go.AddComponent<ToggleOffVisual>();
        var visual = new GameObject("visual");
        offVisual.Set("toggle", toggle).Set("visual", visual);
        go.SetActive(true);
        Assert.True(visual.activeSelf);

        // The visual follows each change of isOn at once, without any frames being run.
        toggle.isOn = true;
        Assert.False(visual.activeSelf);
        toggle.isOn = false;
        Assert.True(visual.activeSelf);
    }
}
