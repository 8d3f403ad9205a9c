using Peru;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// Data of the decryption wizard: the container, its password and the folder to restore into
	/// (DestinationFolderUri).
	/// </summary>
	[System.ComponentModel.DesignerCategory("Code")]
	public class DecryptionData : StatusPageData
	{
		private Uri m_SourceFileUri;

		public DecryptionData(string sRegistryPrefix) : base(sRegistryPrefix)
		{
			PasswordType = PPEncoderObject.PassType.ptString;
			ResultPassword = "";
		}

		public string FileSelectionPageDescription { get; set; }
		public string PasswordPageDescription { get; set; }
		public string DecryptOptionsPageDescription { get; set; }
		public int FileSelectionPageNumber { get; set; }
		public int PasswordPageNumber { get; set; }
		public int DecryptOptionsPageNumber { get; set; }

		/// <summary>
		/// The password, or the key file's or security key's location, by PasswordType.
		/// </summary>
		public string ResultPassword { get; set; }
		public PPEncoderObject.PassType PasswordType { get; set; }

		public Uri SourceFileUri
		{
			get { return m_SourceFileUri; }
			set
			{
				m_SourceFileUri = value;
				notifyPropertyChanged("SourceFileUri");
				notifyPropertyChanged("SourceFileString");
			}
		}

		public string SourceFileString
		{
			get { return m_SourceFileUri == null ? "" : Pathes.UriToNativePath(m_SourceFileUri); }
			set { SourceFileUri = string.IsNullOrEmpty(value) ? null : Pathes.NativePathToUri(value); }
		}

		/// <summary>
		/// True when the container exists and a destination folder is set.
		/// </summary>
		public bool Check()
		{
			return m_SourceFileUri != null && Peru.System.FileExists(m_SourceFileUri)
				&& DestinationFolderUri != null;
		}
	}
}
