// Stand-in for UnityEngine.SystemInfo (Unity engine): no GPU compute.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;

        public static bool supportsComputeShaders => false;
    }
}
