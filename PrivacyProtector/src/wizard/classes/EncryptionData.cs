using System;
using System.IO;
using Peru;
using PrivacyProtector.Interop.classes;
using Uri = Peru.Uri;

namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// Data of the encryption wizard: the files (from DeleteFileData), the container to write, the
	/// password and the options. The burn and mail wizards derive from it.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Code")]
	public class EncryptionData : DeleteFileData
	{
		/// <summary>
		/// Extension of a self-extracting container.
		/// </summary>
		public const string SelfExtractExtension = ".exe";

		private string m_sOutputFilename = "";
		private bool m_bMakeSelfExtract;

		public EncryptionData(string sRegistryPrefix) : base(sRegistryPrefix)
		{
			AllowSelfExtract = true;
			Compress = true;
			PasswordType = PPEncoderObject.PassType.ptString;
			ResultPassword = "";
		}

		public string DestinationPageDescription { get; set; }
		public string PasswordPageDescription { get; set; }
		public int DestinationPageNumber { get; set; }
		public int PasswordPageNumber { get; set; }

		/// <summary>
		/// Largest total size of the files; 0 means no limit.
		/// </summary>
		public long FileLimitBytes { get; set; }
		public string FileLimitReasonErrorText { get; set; }
		public string FileLimitReasonErrorCaption { get; set; }

		public bool AllowSelfExtract { get; set; }
		public bool AllowDeleteAfterBurn { get; set; }
		/// <summary>
		/// The container is deleted once it is burned.
		/// </summary>
		public bool DeleteAfterBurn { get; set; }

		public bool MakeSelfExtract
		{
			get { return m_bMakeSelfExtract; }
			set { m_bMakeSelfExtract = value; notifyPropertyChanged("MakeSelfExtract"); }
		}

		public bool Compress { get; set; }
		public bool Verify { get; set; }
		public bool DeleteOriginalFiles { get; set; }

		/// <summary>
		/// The password, or the key file's or security key's location, by PasswordType.
		/// </summary>
		public string ResultPassword { get; set; }
		public PPEncoderObject.PassType PasswordType { get; set; }

		/// <summary>
		/// File name of the container, inside DestinationFolderUri.
		/// </summary>
		public string OutputFilename
		{
			get { return m_sOutputFilename; }
			set { m_sOutputFilename = value ?? ""; notifyPropertyChanged("OutputFilename"); }
		}

		/// <summary>
		/// The container: OutputFilename in DestinationFolderUri.
		/// </summary>
		public Uri DestinationUri
		{
			get { return Pathes.NativePathToUri(Path.Combine(Pathes.UriToNativePath(DestinationFolderUri), OutputFilename)); }
		}

		/// <summary>
		/// The extension of the container the options give, with its dot.
		/// </summary>
		private string OutputExtension(bool bSelfExtract)
		{
			if (bSelfExtract)
				return SelfExtractExtension;
			string sExt = PPApp.Instance.GetFileExtensionSave();
			return sExt.StartsWith(".") ? sExt : "." + sExt;
		}

		public bool CheckEncryptionPossible()
		{
			return GetOutputFileListOkCount() > 0 && DestinationFolderUri != null
				&& RemoveAllPPRelatedExtensions(OutputFilename).Length > 0;
		}

		/// <summary>
		/// Strips every container extension from the end of the name: "a.ppx.exe" gives "a".
		/// </summary>
		public string RemoveAllPPRelatedExtensions(string sFilename)
		{
			string sName = (sFilename ?? "").Trim();
			string[] extensions = { OutputExtension(false), SelfExtractExtension };
			bool bFound = true;
			while (bFound)
			{
				bFound = false;
				foreach (string sExt in extensions)
				{
					if (sName.EndsWith(sExt, StringComparison.OrdinalIgnoreCase))
					{
						sName = sName.Substring(0, sName.Length - sExt.Length);
						bFound = true;
					}
				}
			}
			return sName;
		}

		/// <summary>
		/// Gives the container the one extension of the chosen options, whether the user has just
		/// changed the self-extract option (bUserChanged) or leaves the page.
		/// </summary>
		public void AutocorrectFileName(bool bSelfExtract, bool bUserChanged)
		{
			string sName = RemoveAllPPRelatedExtensions(OutputFilename);
			if (sName.Length > 0)
				OutputFilename = sName + OutputExtension(bSelfExtract);
		}

		/// <summary>
		/// Names the container after the only selected item, or after the folder of several
		/// ("report.doc" gives "report.ppx"), unless a name is already set.
		/// </summary>
		public void AutoInitDefaultName()
		{
			if (RemoveAllPPRelatedExtensions(OutputFilename).Length > 0)
				return;

			string sName = "";
			if (SelectedItems.Count == 1)
				sName = Path.GetFileNameWithoutExtension(SelectedItems[0].Filename);
			else if (BaseUri != null)
				sName = BaseUri.Filename.TrimEnd(':');
			if (sName.Length == 0)
				sName = "encrypted";
			OutputFilename = sName + OutputExtension(MakeSelfExtract);
		}
	}
}
