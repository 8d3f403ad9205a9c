using System;
using Adav2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// Starts the disc-recorder library and tells whether the machine has a recorder.
	/// </summary>
	public static class AdavDriveHelper
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// The native side sets the recorder library up on first use of its pointer.
		/// </summary>
		public static void InitAdav()
		{
			log.Info("InitAdav: " + PPApp.ADAV_Ptr);
		}

		public static bool IsRecorderInstalled()
		{
			try
			{
				InitAdav();
				return ADAV.DriveCount > 0;
			}
			catch (Exception ex)
			{
				log.Exception(ex);
				return false;
			}
		}
	}
}
