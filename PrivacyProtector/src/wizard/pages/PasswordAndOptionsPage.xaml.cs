/*
 * The page collects the encryption secret and options. One of three radio options is used: a typed
 * password (entered twice, with its strength updated on every change), a key file picked with
 * SelectKeyFile, or the first USB security key. On forward, CanLeavePage first compares the two
 * typed passwords. ReadPassword then turns the chosen option into a string and a PassType, which
 * are stored in EncryptionData. SelectKeyFile and ReadPassword are static and take their controls
 * as arguments, so they depend on no page instance.
 */
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common;
using Peru;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.pages
{
	/// <summary>
	/// The password of the encryption (typed twice, with its strength shown), or a key file, or the
	/// security key on a USB drive; and the encoder's options.
	/// </summary>
	public partial class PasswordAndOptionsPage : UserControl, IWizardPage
	{
		private EncryptionData m_data;

		public PasswordAndOptionsPage(EncryptionData data)
		{
			m_data = data;
			InitializeComponent();
			DataContext = data;
		}

		public IWizardPage Next { get; set; }
		public IWizardPage Prev { get; set; }

		public string HelpTopic
		{
			get { return "password"; }
		}

		public void OnEnter(bool nextPage)
		{
			stepControl.setStep(m_data.PasswordPageNumber, m_data.TotalPageNumbers);
			stepControl.StepDescription = m_data.PasswordPageDescription;
			// The wipe option is shown only when the wizard is set to delete the original files,
			// and this is rechecked on every entry.
			WipeCheckBox.Visibility = m_data.DeleteOriginalFiles ? Visibility.Visible : Visibility.Collapsed;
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
			// Only a typed password must match its repeat; for a key file or a drive the second
			// box is ignored.
			if (PasswordRadio.IsChecked == true && PasswordBox1.Password != PasswordBox2.Password)
			{
				MainWindow.Instance.ShowMessage(
					Lang._("PrivacyProtector.PasswordPage.PasswordsDiffer.Text", "The two passwords differ. Please enter the same password twice."),
					Lang._("PrivacyProtector.PasswordPage.PasswordsDiffer.Caption", "Passwords differ"),
					MessageBoxButton.OK, MessageBoxImage.Hand, 0);
				return false;
			}
			string sPassword;
			PPEncoderObject.PassType type;
			if (!ReadPassword(PasswordRadio, KeyFileRadio, PasswordBox1, KeyFileBox, out sPassword, out type))
				return false;
			m_data.ResultPassword = sPassword;
			m_data.PasswordType = type;
			return true;
		}

		private void PasswordBox1_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// Strength is always rated as a string password and from the first box only, whatever
			// option is selected.
			StrengthControl.SetStrength(PPApp.Instance.GetPasswordStrength(PasswordBox1.Password, PPEncoderObject.PassType.ptString));
		}

		private void KeyFileButton_Click(object sender, RoutedEventArgs e)
		{
			SelectKeyFile(KeyFileBox, KeyFileRadio);
		}

		/// <summary>
		/// Lets the user pick a key file into box and selects its option.
		/// </summary>
		internal static void SelectKeyFile(TextBox box, RadioButton radio)
		{
			var dlg = new Microsoft.Win32.OpenFileDialog();
			if (dlg.ShowDialog() == true)
			{
				box.Text = dlg.FileName;
				radio.IsChecked = true;
			}
		}

		/// <summary>
		/// The password the chosen option gives: the typed text, the key file's location or that
		/// of the key file on the security key. Tells the user and gives false when there is none.
		/// </summary>
		internal static bool ReadPassword(RadioButton passwordRadio, RadioButton keyFileRadio, PasswordBox passwordBox, TextBox keyFileBox,
			out string sPassword, out PPEncoderObject.PassType type)
		{
			string sText, sCaption;
			// When neither of the first two radios is checked, the final branch assumes the USB
			// drive option.
			if (passwordRadio.IsChecked == true)
			{
				type = PPEncoderObject.PassType.ptString;
				sPassword = passwordBox.Password;
				sText = Lang._("PrivacyProtector.PasswordPage.NoPassword.Text", "Please enter a password.");
				sCaption = Lang._("PrivacyProtector.PasswordPage.NoPassword.Caption", "No password");
			}
			else if (keyFileRadio.IsChecked == true)
			{
				type = PPEncoderObject.PassType.ptUri;
				// Surrounding spaces are trimmed from the typed path before the existence test.
				sPassword = keyFileBox.Text.Trim();
				sText = Lang._("PrivacyProtector.PasswordPage.NoKeyFile.Text", "Please select an existing key file.");
				sCaption = Lang._("PrivacyProtector.PasswordPage.NoKeyFile.Caption", "No key file");
			}
			else
			{
				type = PPEncoderObject.PassType.ptDrive;
				sPassword = MainWindow.Instance.GetUsbManager().GetFirstDrivePasswordPath();
				sText = Lang._("PrivacyProtector.PasswordPage.NoSecurityKey.Text", "Please attach a USB drive that holds a security key.");
				sCaption = Lang._("PrivacyProtector.PasswordPage.NoSecurityKey.Caption", "No security key");
			}
			// A key file or drive value must name an existing file and is then passed on as a URI
			// string. A path to a missing file is emptied, so, for example, a mistyped key file
			// path ends in the "No key file" message below. A typed password is kept as typed, so
			// only an empty one fails.
			if (type != PPEncoderObject.PassType.ptString && sPassword.Length > 0 && global::System.IO.File.Exists(sPassword))
				sPassword = Pathes.NativePathToUri(sPassword).ToString();
			else if (type != PPEncoderObject.PassType.ptString)
				sPassword = "";
			if (sPassword.Length == 0)
			{
				MainWindow.Instance.ShowMessage(sText, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand, 0);
				return false;
			}
			return true;
		}
	}
}
