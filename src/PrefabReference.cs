using UnityEngine;

/// <summary>
/// Reference to an asset in a Resources folder by its path, so the asset is only loaded while it is
/// needed.
/// </summary>
[System.Serializable]
public class PrefabReference
{
	[SerializeField]
	private string resourcePath;

	private Object loadedAsset;

	/// <summary>
	/// Loads on the first call and returns the same asset until Unload.
	/// </summary>
	public T Load<T>() where T : Object
	{
		if (loadedAsset == null)
		{
			loadedAsset = Resources.Load<T>(resourcePath);
			if (loadedAsset == null)
			{
				Debug.LogError("No asset of type " + typeof(T).Name + " found at Resources path '" + resourcePath + "'.");
			}
		}
		return loadedAsset as T;
	}

	/// <summary>
	/// Drops the reference and lets the engine free the assets nothing uses any more. Prefabs can't
	/// be unloaded one by one.
	/// </summary>
	public void Unload()
	{
		if (loadedAsset == null)
		{
			return;
		}
		loadedAsset = null;
		Resources.UnloadUnusedAssets();
	}
}
