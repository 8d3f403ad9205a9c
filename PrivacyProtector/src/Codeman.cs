using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace PrivacyProtector
{
	/// <summary>
	/// The Version object for this project
	/// </summary>
	public static class Codeman
	{
		//==============================================
		// Now values
		public static VersionStates VersionState = VersionStates.Stable;

		public enum VersionStates
		{
			Unstable,
			Alpha,
			Beta,
			RC1,
			RC2,
			RC3,
			Stable
		};
		//==============================================

		public static string ProductNumber = "0804";

		// This is defined by Pelmerel. 1.0.0, 1.0.1 usw.
		public static string VersionShort = "1.1.3";

		// This is defined by Pelmerel. 1.0.0.2 usw.
		public static string VersionLong = "1.1.3.107 (0804)";

		public static string UpdateVersionShort = "1.1.3";

		public static string DisplayVersionShort = "1.1.3";

		public static string DisplayVersionLong = "1.1.3.107 (0804)";

		public static string WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Privacy Protector";
		/// <summary>
		/// This is the same path as WindowsRegistryKey without the leading Software\ part, so
		/// change both together.
		/// </summary>
		public static string WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel Privacy Protector";

		public static string ApplicationName = "Pelmerel Privacy Protector";
		public static string ApplicationNameNoSpace = "PelmerelPrivacyProtector";
		public static string ApplicationCompany = "Pelmerel";
		public static string ApplicationCopyright = "Copyright (C) 2008-2015 Pelmerel Technology GmbH Co. KG";

		public static string ObjectName = "PrivacyProtector"; // this has to be the name under Localization
		public static string ModuleName = "PrivacyProtector"; // this has to be the name in fileMgr. For more than one file, iterate by trailing *
	}
}
