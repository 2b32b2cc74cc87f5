/*
 * Exposes a string prefix for remotely tweaked settings keys.
 */
using UnityEngine;

public interface IRemoteTweakable
{
	string RemoteSettingsPrefix { get; }
}
