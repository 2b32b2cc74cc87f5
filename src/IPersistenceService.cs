using System;

/// <summary>
/// Key-value store behind Persistence. Getters return defaultValue for a key that was never set,
/// and the save object methods move the whole store to and from cloud save.
/// </summary>
public interface IPersistenceService
{
  string GetString(string name, string defaultValue = null);
  void SetString(string name, string value);

  bool GetBool(string name, bool defaultValue = false);
  void SetBool(string name, bool value);

  int GetInt(string name, int defaultValue = 0);
  void SetInt(string name, int value);

  float GetFloat(string name, float defaultValue = 0);
  void SetFloat(string name, float value);

  DateTime GetDateTime(string name, DateTime defaultValue);
  void SetDateTime(string name, DateTime value);

  SaveObject GenerateSaveObject();
  SaveObject.Meta GenerateSaveObjectMetadata();
  /// <summary>
  /// Replaces every stored value with the save object's contents.
  /// </summary>
  void LoadSaveObject(SaveObject saveObject);
}
