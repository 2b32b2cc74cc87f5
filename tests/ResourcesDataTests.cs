using UnityEngine;
using Xunit;

/// <summary>The game's data read from a Resources folder of the test's own.</summary>
public class ResourcesDataTests : GameDataTest
{
    [Fact]
    public void WaterCurveAssetLoadsAndItsCurvesInterpolate()
    {
        Asset("Creation/Other/WaterCurves/Standard.asset",
            "{\"m_Script\":\"WaterCurve\",\"EdgeWaterCurve\":{\"m_Curve\":[{\"time\":0,\"value\":0},{\"time\":2,\"value\":1}]}}");

        var curves = WaterCurve.GetDefault();

        Assert.Same(curves, WaterCurve.GetDefault());
        Assert.Equal("Standard", curves.name);
        // Flat tangents: the Hermite curve is at half height halfway and eases in and out.
        Assert.Equal(0.5f, curves.EdgeWaterCurve.Evaluate(1f), 4);
        Assert.Equal(0.15625f, curves.EdgeWaterCurve.Evaluate(0.5f), 4);
        Assert.Equal(1f, curves.EdgeWaterCurve.Evaluate(5f));
    }

    [Fact]
    public void LocalizationFollowsTheSystemLanguageColumn()
    {
        Asset("Generated/Localization.txt", "2\nEnglish\nDutch\nmission-progress\n{progress} of {target}\n{progress} van {target}\n");
        Application.systemLanguage = SystemLanguage.Dutch;
        try
        {
            Localization.Load();

            Assert.Equal("Dutch", Localization.CurrentLanguage);
            Assert.Equal("3 van 10", Localization.GetTranslation("mission-progress", "progress", 3, "target", 10));

            // A listener of the change, such as a text picking its font, reads the new language.
            string seen = null;
            System.Action listener = () => seen = Localization.CurrentLanguage;
            Localization.OnLanguageChanged += listener;
            Localization.SetLanguage("English");
            Localization.OnLanguageChanged -= listener;
            Assert.Equal("English", seen);
        }
        finally
        {
            Application.systemLanguage = SystemLanguage.English;
        }
    }
}
