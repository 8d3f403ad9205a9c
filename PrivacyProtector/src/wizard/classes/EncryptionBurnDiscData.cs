using System.Collections.Generic;
using Adav2.Interop;

namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// Data of the encrypt-and-burn wizard: the container is written to the temp folder, then burned
	/// to the disc in SelectedDestinationDrive.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Code")]
	public class EncryptionBurnDiscData : EncryptionData
	{
		private List<Peru.Uri> m_FilesToBurn = new List<Peru.Uri>();

		public EncryptionBurnDiscData(string sRegistryPrefix) : base(sRegistryPrefix)
		{
		}

		public string SelectDiscDrivePageDescription { get; set; }
		public string BurnStatusPageDescription { get; set; }
		public int SelectDiscDrivePageNumber { get; set; }
		public int BurnStatusPageNumber { get; set; }

		public DriveItem SelectedDestinationDrive { get; set; }

		/// <summary>
		/// Total size of the files to burn.
		/// </summary>
		public long BurnDataSize { get; private set; }

		/// <summary>
		/// Called by the drive list while the drive selection page is shown; null otherwise.
		/// </summary>
		public ADAV.DriveChangedCallback DriveChangedCallback { get; set; }

		public List<Peru.Uri> FilesToBurn
		{
			get { return m_FilesToBurn; }
		}

		/// <summary>
		/// The encrypted container is what goes on the disc.
		/// </summary>
		public void UpdateFilesToBurnData()
		{
			m_FilesToBurn.Clear();
			BurnDataSize = 0;
			if (Peru.System.FileExists(DestinationUri))
			{
				m_FilesToBurn.Add(DestinationUri);
				BurnDataSize = Peru.System.GetFileSize(DestinationUri);
			}
		}

		/// <summary>
		/// A drive is fit when it holds a disc that can be written, or erased and written.
		/// </summary>
		public bool driveOkCheck(object drive)
		{
			DriveItem item = drive as DriveItem;
			if (item == null || item.BaseDrive == null || !item.BaseDrive.HasDisc)
				return false;
			Disc disc = item.BaseDrive.Disc;
			return disc.IsErasable || (disc.IsWritable && disc.IsEmpty);
		}
	}
}
