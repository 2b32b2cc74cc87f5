/*
 * Extension method that copies remote settings into fields of an IRemoteTweakable that carry the
 * RemoteValue attribute. Public and non-public instance fields are scanned. Each field's key is
 * RemoteSettingsPrefix, a dash and the field name, so prefix "Plane" and field "speed" give
 * "Plane-speed". Keys that are missing, and field types other than int, float or string, leave the
 * field unchanged.
 */
using UnityEngine;
using System.Reflection;

public static class RemoteSettingsHelper {

	public static void UpdateRemoteValues(this IRemoteTweakable remoteTweakable, Object valueContainer) {
		var fields = remoteTweakable.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

		// Walks the fields from last to first; the order does not affect the result.
		for (int i = fields.Length; --i > -1; ) {
			var field = fields[i];
			bool isDefined = field.IsDefined(typeof(RemoteValue), true);
			if (!isDefined) {
				continue;
			}
			string key = remoteTweakable.RemoteSettingsPrefix + "-" + field.Name;
			if (!RemoteSettingsProvider.HasKey(key)) {
				continue;
			}
			if (field.FieldType == typeof(int)) {
				field.SetValue(remoteTweakable, RemoteSettingsProvider.GetInt(key));
			} else if (field.FieldType == typeof(float)) {
				field.SetValue(remoteTweakable, RemoteSettingsProvider.GetFloat(key));
			} else if (field.FieldType == typeof(string)) {
				field.SetValue(remoteTweakable, RemoteSettingsProvider.GetString(key));
			}
		}
	}
} // class RemoteSettingsHelper
