/// <summary>
/// Builds log lines tagged with their topic, so the console can be searched by topic.
/// </summary>
public static class FFLogger
{
    /// <summary>
    /// The message prefixed with its topic, e.g. "[Facebook] Logged in"; untagged with None.
    /// </summary>
    public static string Get(string message, FFLogType type = FFLogType.None)
    {
        if (type == FFLogType.None)
        {
            return message;
        }

        return "[" + type + "] " + message;
    }
}
