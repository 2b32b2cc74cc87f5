using UnityEngine;

public static class SingularManager {
	public const string API_KEY = "YOUR_SINGULAR_API_KEY";
	public const string API_SECRET = "YOUR_SINGULAR_API_SECRET";

	/// <summary>
	/// The SDK runs as a component, so it needs a host GameObject in the scene.
	/// </summary>
	public static void Initialize() {
		// create a game object
		var gameobject = new GameObject("Singular");
		// add the script
		var singularSDK = gameobject.AddComponent<SingularSDK>();
	}
} // class SingularManager
