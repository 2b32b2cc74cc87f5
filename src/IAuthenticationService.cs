/*
 * Contract for signing a player in and out, registering and renaming them, and looking up an
 * existing device user. Outcomes arrive through success and failure callbacks rather than return
 * values.
 */
using System;


using Random = UnityEngine.Random;

public interface IAuthenticationService
{
  string LocalUserId { get; }
  bool IsCloudSaveEnabled { get; }

  void Connect(Action onSuccess, Action onFail, string displayName = null);

  void Disconnect();

  void Register(string displayName, Action onSuccess, Action onFailed);

  void CheckForExistingDeviceUser(Action<string> onUserExists, Action onIsNewUser, Action onFail);

  void ChangeDisplayName(string newDisplayName, Action onSuccess, Action onFail);

  bool IsAuthenticated();
}
