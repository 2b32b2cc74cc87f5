// Stand-in for UniClipboard, the device clipboard. There is no device: the text is kept in memory.
public static class UniClipboard
{
    static string text = "";

    public static void SetText(string value)
    {
        text = value ?? "";
        UnityEngine.Debug.Log("UniClipboard: copied \"" + text + "\"");
    }

    public static string GetText()
    {
        return text;
    }
}
