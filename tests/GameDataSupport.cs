using System.IO;
using UnityEngine;

/// <summary>
/// Tests whose code loads the game's data assets: a Resources folder and a player data folder of
/// the test's own, holding the few assets those paths need.
/// </summary>
public abstract class GameDataTest : EngineTest
{
    readonly string savedDataPath = Application.persistentDataPath;

    /// <summary>The test's own folder: the Resources assets, and the player data in "save".</summary>
    protected string Folder { get; } = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    protected GameDataTest()
    {
        Application.persistentDataPath = Path.Combine(Folder, "save");
        Asset("Other/Monetization.asset", "{'m_Script':'Monetization','InitialFuelMax':5,'ShopCoinAmounts':[{'Coins':10000,'ProductID':0}]}");
        Asset("Other/Experience.asset", "{'m_Script':'Experience','RequiredExperiencePerLevel':100}");
        Asset("Other/Game.asset", "{'m_Script':'Game'}");
        Asset("Other/BuildVersion.txt", "1.0.0");
        Asset("Content/Planes/Production/PlaneBundleLibrary.asset", "{'m_Script':'PlaneBundleLibrary','bundles':[]}");
        Asset("Content/Levels/Production/LevelPackLibrary.asset", "{'m_Script':'LevelPackLibrary','packs':[]}");
        // The forest theme the surfaces fall back on outside a level chunk.
        Asset("Creation/Themes/Forest/Forest.asset", "{'m_Script':'ThemeGroup','themes':['Creation/Themes/Forest/Day']}");
        Asset("Creation/Themes/Forest/Day.asset", "{'m_Script':'Theme','isDefault':true,'themeGroup':'Creation/Themes/Forest/Forest'}");
        Asset("Generated/Localization.txt", "1\nEnglish\n");
        Resources.rootPath = Folder;
    }

    /// <summary>Writes a file of the Resources folder (path with its extension); ' stands for ".</summary>
    protected void Asset(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder, path)));
        File.WriteAllText(Path.Combine(Folder, path), text.Replace('\'', '"'));
    }

    public override void Dispose()
    {
        Application.persistentDataPath = savedDataPath;
        PlayerPrefs.HasKey(""); // writes this test's values away before the folder goes
        Resources.rootPath = null;
        base.Dispose();
        Directory.Delete(Folder, true);
    }
}
