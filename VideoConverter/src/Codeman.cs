/*
 * Holds process-wide product identity and version values that other code reads; MainWindow uses
 * them for its title and its About dialog. Every member is a public static field that is not
 * readonly, so any code can change these values at runtime.
 */
namespace VideoConverter
{
    public static class Codeman
    {
        public enum VersionStates
        {
            Unstable,
            Alpha,             // this is a alpha version
            Beta,              // this is a beta version
			RC1,              
			RC2,              
			RC3,              
			Stable,            // this is a stable version
        }

        /// <summary>
        /// ShowAboutDialog tests this only against Beta, so with Stable the About dialog receives
        /// false.
        /// </summary>
        public static VersionStates VersionState = VersionStates.Stable;

        public static string  ProductNumber   = "0096";
        public static string  ObjectName      = "VideoConverter";
        public static string  ModuleName      = "VideoConverter";
        public static string  VersionShort    = "1.0.0";
        /// <summary>
        /// Shown in parentheses after ApplicationName in the About dialog's title and product text.
        /// </summary>
        public static string  VersionLong     = "1.0.0.44 (0096)"; // displayed to the user
        public static string  UpdateVersionShort = "1.0.0";
        public static string  DisplayVersionShort = "1.0.0";
        public static string  DisplayVersionLong = "1.0.0.44 (0096)";
        /// <summary>
        /// Same path as WindowsRegistryKeyNoSoftware with a leading Software segment; the two
        /// strings must be kept in step by hand.
        /// </summary>
        public static string  WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Video Converter";
        public static string  WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel Video Converter";
        

        public static string  ApplicationName = "Pelmerel Video Converter";
        public static string  ApplicationNameNoSpace = "PelmerelVideoConverter";
        public static string  ApplicationCompany = "Pelmerel";
        public static string  ApplicationCopyright = "Copyright (C) 2008-2017 Pelmerel Technology GmbH Co. KG";

    } // public static class Codeman
} // namespace VideoConverter
