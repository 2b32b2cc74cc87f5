using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ToggleOffVisualTests : EngineTest
{
    [Fact]
    public void VisualShowsOnlyWhileTheToggleIsOff()
    {
        var go = new GameObject("toggle");
        go.SetActive(false);
        var toggle = go.AddComponent<Toggle>();
        var offVisual = go.AddComponent<ToggleOffVisual>();
        var visual = new GameObject("visual");
        foreach (var (name, value) in new (string, object)[] { ("toggle", toggle), ("visual", visual) })
            typeof(ToggleOffVisual).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(offVisual, value);
        go.SetActive(true);
        Assert.True(visual.activeSelf);

        toggle.isOn = true;
        Assert.False(visual.activeSelf);
        toggle.isOn = false;
        Assert.True(visual.activeSelf);
    }
}
