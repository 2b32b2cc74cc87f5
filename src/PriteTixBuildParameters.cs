/// <summary>
/// Constant build settings: build number and branch, bundle identifiers for each platform, the iOS
/// target and store identifiers, and a debug flag held as a static readonly field.
/// </summary>
public static class PriteTixBuildParameters {

	public const int BUILD_NUMBER = 73;
	public const string BUILD_BRANCH = "Master";

	public const string ANDROID_BUNDLE_IDENTIFIER = "com.galrenix.rescuewings";
	public const string IOS_BUNDLE_IDENTIFIER = "nl.jaltevex.enterprise.pritetix";

	public const string IOS_TARGET_VERSIONING_STRING = "10.0";
	public const string IOS_DEVELOPMENT_TEAM_ID = "YOUR_TEAM_ID";

	public const string IOS_APPLICATION_NUMBER = "YOUR_APP_STORE_ID";

	public static readonly bool DEBUG_BUILD = false;
}
