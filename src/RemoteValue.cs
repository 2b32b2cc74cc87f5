using System;

/// <summary>
/// Marks fields that UpdateRemoteValues may set from remote settings.
/// </summary>
public class RemoteValue : Attribute {
} // class RemoteValue
