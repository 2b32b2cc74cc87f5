/*
 * Checks two save paths without a player run. Prefs written and saved under the persistent data
 * folder are gathered into a SaveObject, whose JSON round-trips through JsonUtility with keys,
 * values and metadata intact. A store receipt's payload, itself JSON held in a string, is parsed
 * into its fields.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class SaveDataTests : GameDataTest
{
    [Fact]
    public void SavedPrefsReachTheCloudSaveJsonAndBack()
    {
        string folder = Application.persistentDataPath;
        PlayerPrefs.SetInt("Coins", 120);
        PlayerPrefs.SetFloat("MusicVolume", 0.5f);
        PlayerPrefs.SetString("DisplayName", "Ace");
        PlayerPrefs.Save();
        // A later run reads the values back from the player's data folder.
        Application.persistentDataPath = Path.Combine(folder, "other");
        // With the data folder pointed elsewhere the key is absent, so the saved prefs are tied to
        // the folder and not held apart from it.
        Assert.False(PlayerPrefs.HasKey("Coins"));
        Application.persistentDataPath = folder;

        var meta = new SaveObject.Meta(System.DateTime.UtcNow, "device", 3, 2, 120);
        // The Stored entries name only keys; their values are taken from the prefs just saved, as
        // the assertions on the round-tripped object show.
        var save = new SaveObject("p1", meta,
            new List<StoredString> { new StoredString("DisplayName") },
            new List<StoredInt> { new StoredInt("Coins") },
            new List<StoredFloat> { new StoredFloat("MusicVolume") });
        var back = JsonUtility.FromJson<SaveObject>(save.ToString());

        Assert.Equal("Coins", back.Ints[0].Key);
        Assert.Equal(120, back.Ints[0].Value);
        Assert.Equal(0.5f, back.Floats[0].Value);
        Assert.Equal("Ace", back.Strings[0].Value);
        Assert.Equal(3, back.Metadata.Level);
        Assert.Equal(meta.TimestampDateTime, back.Metadata.TimestampDateTime);
    }

    [Fact]
    public void ReceiptPayloadIsReadFromItsNestedJson()
    {
        var receipt = ProductReceipt.Create(
            "{\"Store\":\"GooglePlay\",\"TransactionID\":\"t1\",\"Payload\":\"{\\\"json\\\":\\\"{}\\\",\\\"signature\\\":\\\"sig\\\"}\"}");

        Assert.Equal("GooglePlay", receipt.Store);
        Assert.Equal("sig", receipt.PayloadAndroid.signature);
        Assert.Equal("{}", receipt.PayloadAndroid.json);
    }
}
