// Stand-in for UnityEngine.SystemInfo: what the player knows of this machine.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
    }
}
