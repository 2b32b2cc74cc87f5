/*
 * Loads one shared settings asset from Resources on first access and reads the build version from
 * the first line of a text resource. It checks that version against a comma-separated list of
 * allowed versions, which remote settings can overwrite. Initialize applies remote values once and
 * again whenever new settings arrive.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Game")]
public class Game : ScriptableObject, IRemoteTweakable {

	public static Game Instance {
		get {
			if (instance == null) {
				instance = Resources.Load<Game>("Other/Game");
			}
			return instance;
		}
	}
	private static Game instance;

	[SerializeField]
	[RemoteValue]
	private string validBuildVersions;

	private string buildVersion;
	public string BuildVersion {
		get {

			// The version is read once and cached; if the first line is empty, it is read again on
			// every call.
			if (string.IsNullOrEmpty(buildVersion)) {
				TextAsset data = Resources.Load<TextAsset>("Other/BuildVersion");

				// can't use split with \r\n because of a unity bug (http://forum.unity3d.com/threads/c-textasset-split-n-returns-empty-n-for-every-other-line-on-android-build.356846/)
				buildVersion = data.text.Split('\n')[0].Replace("\r", string.Empty);
			}

			return buildVersion;
		}
	}

	public bool IsValidBuildVersion {
		get {
			var validVersions = new System.Collections.Generic.List<string>(validBuildVersions.Split(','));
			// Empty entries are dropped, so "1.2,,1.3," yields two versions; with none left, every
			// build counts as valid.
			validVersions.RemoveAll(string.IsNullOrEmpty);

			if (validVersions.Count == 0) {
				return true;
			}

			return validVersions.Contains(BuildVersion);
		}
	}

	public string StoreURL {
		get {
			string url = "test-url";
			
			url = "market://details?id=com.galrenix.rescuewings";
			
			return url;
		}
	}

	public string RemoteSettingsPrefix {
		get {
			return name;
		}
	}

	public static void Initialize() {

		RemoteSettingsHelper.UpdateRemoteValues(Instance, Instance);

		// Each Initialize call adds another handler.
		RemoteSettingsProvider.SettingsAvailable += () => {
			RemoteSettingsHelper.UpdateRemoteValues(Instance, Instance);
		};
	}
}
