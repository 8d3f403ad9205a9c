using System;
using Microsoft.Win32;

namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// Tells whether the user has a mail program that Common.Mailer.Mailer can hand a message to.
	/// </summary>
	public static class MailManager
	{
		/// <summary>
		/// True when a program is registered for .eml messages.
		/// </summary>
		public static bool IsMailerAvailable()
		{
			try
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(".eml"))
				{
					return key != null && !string.IsNullOrEmpty(key.GetValue("") as string);
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
