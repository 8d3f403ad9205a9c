/*
 * Page where the user picks the folder the decrypted files go into. Going forward requires a
 * folder that passes the read-only check, and only then are the choices stored as defaults; going
 * back is never checked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Ash_Lang2.Interop;
using Common;
using Peru;
using PrivacyProtector.wizard.classes;
using UserControl = System.Windows.Controls.UserControl;

namespace PrivacyProtector.wizard.pages
{
	/// <summary>
	/// The folder the decrypted files are restored into.
	/// </summary>
	public partial class DecryptionOptionsPage : UserControl, IWizardPage
	{
		private DecryptionData m_data;

		public DecryptionOptionsPage(DecryptionData data)
		{
			m_data = data;
			InitializeComponent();
			DataContext = data;
		}

		public IWizardPage Next { get; set; }
		public IWizardPage Prev { get; set; }

		public string HelpTopic
		{
			get { return "decryptoptions"; }
		}

		public void OnEnter(bool nextPage)
		{
			stepControl.setStep(m_data.DecryptOptionsPageNumber, m_data.TotalPageNumbers);
			stepControl.StepDescription = m_data.DecryptOptionsPageDescription;
		}

		public void OnEntered(bool nextPage)
		{
		}

		public void OnLeave(bool nextPage)
		{
		}

		public bool CanLeavePage(bool nextPage)
		{
			if (!nextPage)
				return true;
			if (m_data.DestinationFolderUri == null)
			{
				MainWindow.Instance.ShowMessage(
					Lang._("PrivacyProtector.DecryptionOptionsPage.NoDestinationFolder.Text", "Please select a folder for the decrypted files."),
					Lang._("PrivacyProtector.DestinationPage.NoDestinationFolder.Caption", "No destination folder"),
					MessageBoxButton.OK, MessageBoxImage.Hand, 0);
				return false;
			}
			// A false result blocks the page.
			if (!utils.CheckReadOnlyDestinationFolder(m_data.DestinationFolderUri))
				return false;
			// Reached only after both checks pass, so defaults are stored only for a usable
			// folder.
			m_data.StoreDefaultValues();
			return true;
		}

		private void BrowseButton_Click(object sender, RoutedEventArgs e)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				// The current folder is preselected only if it still exists on disk.
				if (m_data.DestinationFolderUri != null && Peru.System.FolderExists(m_data.DestinationFolderUri))
					dlg.SelectedPath = Pathes.UriToNativePath(m_data.DestinationFolderUri);
				// Cancel leaves the destination unchanged.
				if (dlg.ShowDialog() == DialogResult.OK)
					m_data.DestinationFolderString = dlg.SelectedPath;
			}
		}
	}
}
