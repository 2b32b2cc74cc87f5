/// <summary>
/// The topic a log line belongs to; FFLogger.Get tags the line with it.
/// </summary>
public enum FFLogType
{
    None,
    Analytics,
    Facebook,
    LocalNotifications,
    Odd
}
