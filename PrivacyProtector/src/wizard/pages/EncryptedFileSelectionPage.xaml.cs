/*
 * The page lets the user choose the encrypted container to decrypt. The Browse dialog writes the
 * chosen path into the shared DecryptionData, which is also the page's binding source. Going
 * forward is refused until that file exists and the app takes it for an encrypted file.
 */
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.pages
{
	/// <summary>
	/// First page of the decryption wizard: the encrypted container to open.
	/// </summary>
	public partial class EncryptedFileSelectionPage : UserControl, IWizardPage
	{
		private DecryptionData m_data;

		public EncryptedFileSelectionPage(DecryptionData data)
		{
			m_data = data;
			InitializeComponent();
			DataContext = data;
		}

		public IWizardPage Next { get; set; }
		public IWizardPage Prev { get; set; }

		public string HelpTopic
		{
			get { return "encryptedfile"; }
		}

		public void OnEnter(bool nextPage)
		{
			stepControl.setStep(m_data.FileSelectionPageNumber, m_data.TotalPageNumbers);
			stepControl.StepDescription = m_data.FileSelectionPageDescription;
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
			Peru.Uri file = m_data.SourceFileUri;
			// The tests run in order (null, then existence, then the encrypted-file test), so each
			// later call only sees a file that passed the earlier ones. Going back skips all of
			// them.
			if (file == null || !Peru.System.FileExists(file) || !PPApp.Instance.IsEncryptedFile(file))
			{
				MainWindow.Instance.ShowMessage(
					Lang._("PrivacyProtector.EncryptedFileSelectionPage.NoFile.Text", "Please select an encrypted file."),
					Lang._("PrivacyProtector.FileSelectorPage.NoFiles.Caption", "No file selected"),
					MessageBoxButton.OK, MessageBoxImage.Hand, 0);
				return false;
			}
			return true;
		}

		private void BrowseButton_Click(object sender, RoutedEventArgs e)
		{
			string sExt = PPApp.Instance.GetFileExtensionsLoad().TrimStart('.');
			var dlg = new Microsoft.Win32.OpenFileDialog();
			// The load extension is used without its leading dot and is joined with .exe. For an
			// extension ".abc", both the label and the pattern read "*.abc;*.exe".
			dlg.Filter = Lang._("PrivacyProtector.EncryptedFileSelectionPage.Filter", "Encrypted files") + " (*." + sExt + ";*.exe)|*." + sExt + ";*.exe";
			if (dlg.ShowDialog() == true)
				m_data.SourceFileString = dlg.FileName;
		}
	}
}
