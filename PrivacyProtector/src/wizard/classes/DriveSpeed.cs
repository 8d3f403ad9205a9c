using System.Globalization;
using Adav2.Interop.Types;

namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// A write speed of a recorder, as offered on the drive speed slider.
	/// </summary>
	public class DriveSpeed
	{
		private readonly string m_sLabel;

		public DriveSpeed(double fSpeed, DriveSpeedUnits units)
		{
			Speed = fSpeed;
			DriveSpeedUnits = units;
		}

		/// <summary>
		/// A speed shown by name, such as "Auto" (speed 0).
		/// </summary>
		public DriveSpeed(double fSpeed, string sLabel)
		{
			Speed = fSpeed;
			DriveSpeedUnits = DriveSpeedUnits.ADAV_DRIVE_SPEED_KBS;
			m_sLabel = sLabel;
		}

		public double Speed { get; private set; }
		public DriveSpeedUnits DriveSpeedUnits { get; private set; }

		/// <summary>
		/// The tick label: the name, or the speed as a multiple of single DVD speed (1385 KB/s), e.g. "4x".
		/// </summary>
		public override string ToString()
		{
			if (m_sLabel != null)
				return m_sLabel;
			return (Speed / 1385).ToString("0.#", CultureInfo.InvariantCulture) + "x";
		}
	}
}
