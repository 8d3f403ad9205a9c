/*
 * The page lets the user browse one folder at a time and select items in it for the encrypt or
 * delete wizard. Up, Browse and a double-click on a folder all go through showFolder, which keeps
 * m_folder, the path box, the Up button and the list in step. On forward, the selected URIs and
 * the folder they came from are written into the shared DeleteFileData. Its BaseUri, if already
 * set, is where the page starts when first shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Common;
using Peru;
using PrivacyProtector.wizard.classes;
using PrivacyProtector.wizard.controls;
using UserControl = System.Windows.Controls.UserControl;

namespace PrivacyProtector.wizard.pages
{
	/// <summary>
	/// First page of the encrypt and delete wizards: the user picks files and folders of one folder.
	/// </summary>
	public partial class FileSelectorPage : UserControl, IWizardPage
	{
		private DeleteFileData m_data;
		private FileListBox m_fileList;
		private Uri m_folder;

		public FileSelectorPage(DeleteFileData data)
		{
			m_data = data;
			InitializeComponent();
			DataContext = data;
			m_fileList = new FileListBox(FilesListBox, true);
		}

		public IWizardPage Next { get; set; }
		public IWizardPage Prev { get; set; }

		public string HelpTopic
		{
			get { return "fileselection"; }
		}

		private void showFolder(Uri folder)
		{
			m_folder = folder;
			FolderBox.Text = Pathes.UriToNativePath(folder);
			UpButton.IsEnabled = Pathes.HasParentFolder(folder);
			((IFileListBox)m_fileList).SetCurrentFolderUri(folder, null);
		}

		public void OnEnter(bool nextPage)
		{
			stepControl.setStep(m_data.FileSelectionPageNumber, m_data.TotalPageNumbers);
			stepControl.StepDescription = m_data.FileSelectionPageDescription;
			// Only the first entry picks a start folder: BaseUri from the data, else the user's
			// Desktop. Later entries keep whatever folder the user last viewed.
			if (m_folder == null)
				showFolder(m_data.BaseUri ?? Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.UserFilesFolderType_Desktop));
		}

		public void OnEntered(bool nextPage)
		{
		}

		public bool CanLeavePage(bool nextPage)
		{
			if (!nextPage)
				return true;
			var selected = m_fileList.GetSelectedItemUris();
			// An empty selection keeps the user on the page, with texts supplied by the data so
			// each wizard can word them its own way.
			if (selected.Count == 0)
			{
				MainWindow.Instance.ShowMessage(m_data.NoFilesSelectedErrorText, m_data.NoFilesSelectedErrorCaption,
					MessageBoxButton.OK, MessageBoxImage.Hand, 0);
				return false;
			}
			// Items and folder are stored only on a successful forward step, so going back leaves
			// the data as it was.
			m_data.SelectedItems = selected;
			m_data.BaseUri = m_folder;
			return true;
		}

		public void OnLeave(bool nextPage)
		{
		}

		private void UpButton_Click(object sender, RoutedEventArgs e)
		{
			if (m_folder != null && Pathes.HasParentFolder(m_folder))
				showFolder(Pathes.GetParentFolderUri(m_folder));
		}

		private void BrowseButton_Click(object sender, RoutedEventArgs e)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				// With no current folder, the dialog opens at its own default.
				if (m_folder != null)
					dlg.SelectedPath = Pathes.UriToNativePath(m_folder);
				if (dlg.ShowDialog() == DialogResult.OK)
					showFolder(Pathes.NativePathToUri(dlg.SelectedPath));
			}
		}

		/// <summary>
		/// A double-clicked folder is opened.
		/// </summary>
		private void FilesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			FileListboxItem item = FilesListBox.SelectedItem as FileListboxItem;
			if (item != null && Peru.System.FolderExists(item.uri))
				showFolder(item.uri);
		}
	}
}
