using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Tests
{
    /// <summary>
    /// Points the native stand-in (privprot_shared) at test folders. On Linux it doesn't see the managed
    /// environment, so the variables are set through libc.
    /// </summary>
    internal static class NativeEnvironment
    {
        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int unix_setenv(string name, string value, int overwrite);

        public static void Set(string name, string value)
        {
            if (OperatingSystem.IsWindows())
                Environment.SetEnvironmentVariable(name, value);
            else
                unix_setenv(name, value, 1);
        }

        /// <summary>The stand-in keeps its settings under the user's configuration folder: here a test folder.</summary>
        public static void SetConfigFolder(string folder)
        {
            Set("XDG_CONFIG_HOME", folder);
            Set("APPDATA", folder);
        }
    }
}
