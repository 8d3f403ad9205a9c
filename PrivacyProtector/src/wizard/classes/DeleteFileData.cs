using System.Collections.Generic;
using System.Windows;
using Peru;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// Data of the secure-delete wizard, and the file-selection part that the encryption wizards
	/// share (EncryptionData derives from it): the items picked on the FileSelectorPage and the lists
	/// that FileCollectorBackgroundWorker fills from them.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Code")]
	public class DeleteFileData : StatusPageData
	{
		private bool m_bWipeFilesBoxVisible;
		private bool m_bRebootBoxVisible;
		private bool m_bWipeFilesChecked;
		private bool m_bRebootChecked;

		private List<Uri> m_SelectedItems = new List<Uri>();
		private List<Uri> m_FileListOk = new List<Uri>();
		private List<Uri> m_FolderListOk = new List<Uri>();
		private List<Uri> m_FileListKeyFiles = new List<Uri>();
		private List<Uri> m_FileListEncrypted = new List<Uri>();
		private List<Uri> m_FileListOs = new List<Uri>();
		private List<Uri> m_FolderListOs = new List<Uri>();
		private long m_nFileListOkSize;

		public DeleteFileData(string sRegistryPrefix) : base(sRegistryPrefix)
		{
		}

		public string NoFilesSelectedErrorText { get; set; }
		public string NoFilesSelectedErrorCaption { get; set; }
		public string FileSelectionPageDescription { get; set; }
		public int FileSelectionPageNumber { get; set; }

		/// <summary>
		/// Encrypted files are collected like any other file; otherwise they are only counted.
		/// </summary>
		public bool AllowCollectEncryptedFiles { get; set; }

		// Kept as bool, so that the data runs without WPF; the pages bind the Visibility.
		public Visibility WipeFilesBoxVisibility
		{
			get { return m_bWipeFilesBoxVisible ? Visibility.Visible : Visibility.Collapsed; }
			set { m_bWipeFilesBoxVisible = value == Visibility.Visible; }
		}

		public Visibility RebootBoxVisibility
		{
			get { return m_bRebootBoxVisible ? Visibility.Visible : Visibility.Collapsed; }
			set { m_bRebootBoxVisible = value == Visibility.Visible; }
		}

		/// <summary>
		/// Files are overwritten before they are deleted.
		/// </summary>
		public bool WipeFilesChecked
		{
			get { return m_bWipeFilesChecked; }
			set { m_bWipeFilesChecked = value; notifyPropertyChanged("WipeFilesChecked"); }
		}

		/// <summary>
		/// Locked items are deleted at the next restart.
		/// </summary>
		public bool RebootChecked
		{
			get { return m_bRebootChecked; }
			set { m_bRebootChecked = value; notifyPropertyChanged("RebootChecked"); }
		}

		/// <summary>
		/// Deletes one collected file (wiped when chosen) or folder; a failure other than -2 is kept
		/// as a problem file, for the next restart when chosen.
		/// </summary>
		public void DeleteOutputItem(Uri uri, bool bFile, IDeleteProgressHandler handler)
		{
			int result = bFile ? PPApp.Instance.HandleDeleteFile(uri, WipeFilesChecked, RebootChecked, handler)
				: PPApp.Instance.HandleDeleteFolder(uri, false, true, RebootChecked, handler);
			if (result < 0 && result != -2)
				AddDeleteProblemFileUri(uri, RebootChecked);
		}

		/// <summary>
		/// Files and folders picked by the user; all lie in one folder, BaseUri.
		/// </summary>
		public List<Uri> SelectedItems
		{
			get { return m_SelectedItems; }
			set { m_SelectedItems = value ?? new List<Uri>(); }
		}

		/// <summary>
		/// The folder that holds the selected items; paths inside the container are relative to it.
		/// </summary>
		public Uri BaseUri { get; set; }

		public override void CleanOutputFileLists()
		{
			base.CleanOutputFileLists();
			m_FileListOk.Clear();
			m_FolderListOk.Clear();
			m_FileListKeyFiles.Clear();
			m_FileListEncrypted.Clear();
			m_FileListOs.Clear();
			m_FolderListOs.Clear();
			m_nFileListOkSize = 0;
		}

		public void AddOutputFileOk(Uri file, long nSize)
		{
			m_FileListOk.Add(file);
			m_nFileListOkSize += nSize;
		}

		public void AddOutputFolderOk(Uri folder) { m_FolderListOk.Add(folder); }
		public void AddOutputKeyFile(Uri file) { m_FileListKeyFiles.Add(file); }
		public void AddOutputEncryptedFile(Uri file) { m_FileListEncrypted.Add(file); }
		public void AddOutputOsFile(Uri file) { m_FileListOs.Add(file); }
		public void AddOutputOsFolder(Uri folder) { m_FolderListOs.Add(folder); }

		public List<Uri> GetOutputFileListOk() { return m_FileListOk; }
		public List<Uri> GetOutputFolderListOk() { return m_FolderListOk; }
		public int GetOutputFileListOkCount() { return m_FileListOk.Count; }
		public long GetOutputFileListOkSize() { return m_nFileListOkSize; }
		public int GetOutputFolderListOkCount() { return m_FolderListOk.Count; }
		public int GetOutputFileListKeyFilesCount() { return m_FileListKeyFiles.Count; }
		public int GetOutputFileListEncryptedCount() { return m_FileListEncrypted.Count; }
		public int GetOutputFileListOsCount() { return m_FileListOs.Count; }
		public int GetOutputFolderListOsCount() { return m_FolderListOs.Count; }

		/// <summary>
		/// Moves the security key files found among the items into the list of files to process.
		/// </summary>
		public void TransferKeyFilesToNormalFiles()
		{
			foreach (Uri file in m_FileListKeyFiles)
			{
				AddOutputFileOk(file, Peru.System.GetFileSize(file));
			}
			m_FileListKeyFiles.Clear();
		}
	}
}
