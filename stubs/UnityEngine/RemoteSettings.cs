// Stand-in for Unity Remote Settings (UnityEngine.RemoteSettings). No server is reached: nothing is
// ever fetched, so every getter answers the default it is given (or the type's default),
// HasKey is false, WasLastUpdatedFromServer is false and Updated never fires.
namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        public static event UpdatedEventHandler Updated;

        public static bool WasLastUpdatedFromServer() => false;
        public static bool HasKey(string key) => false;
        public static int GetInt(string key) => 0;
        public static int GetInt(string key, int defaultValue) => defaultValue;
        public static float GetFloat(string key) => 0f;
        public static float GetFloat(string key, float defaultValue) => defaultValue;
        public static string GetString(string key) => "";
        public static string GetString(string key, string defaultValue) => defaultValue;
    }
}
