using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using Common.Wizard.Interfaces;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.pages
{
	/// <summary>
	/// The password of the container to decrypt, or its key file, or the security key. Enter in the
	/// password box goes on to the next page.
	/// </summary>
	public partial class DecryptionPasswordPage : UserControl, IWizardPage
	{
		private DecryptionData m_data;

		public DecryptionPasswordPage(DecryptionData data)
		{
			m_data = data;
			InitializeComponent();
			DataContext = data;
			Loaded += (s, e) =>
			{
				if (HandleEnterEventsOnLoading)
					PasswordBox1.Focus();
			};
		}

		public IWizardPage Next { get; set; }
		public IWizardPage Prev { get; set; }

		/// <summary>
		/// The page is the first one shown (a file was given at start): the password box takes the
		/// keyboard at once, so Enter works without a click.
		/// </summary>
		public bool HandleEnterEventsOnLoading { get; set; }

		public string HelpTopic
		{
			get { return "decryptpassword"; }
		}

		public void OnEnter(bool nextPage)
		{
			stepControl.setStep(m_data.PasswordPageNumber, m_data.TotalPageNumbers);
			stepControl.StepDescription = m_data.PasswordPageDescription;
		}

		public void OnEntered(bool nextPage)
		{
			PasswordBox1.Focus();
		}

		public void OnLeave(bool nextPage)
		{
		}

		public bool CanLeavePage(bool nextPage)
		{
			if (!nextPage)
				return true;
			string sPassword;
			PPEncoderObject.PassType type;
			if (!PasswordAndOptionsPage.ReadPassword(PasswordRadio, KeyFileRadio, PasswordBox1, KeyFileBox, out sPassword, out type))
				return false;
			m_data.ResultPassword = sPassword;
			m_data.PasswordType = type;
			return true;
		}

		private void KeyFileButton_Click(object sender, RoutedEventArgs e)
		{
			PasswordAndOptionsPage.SelectKeyFile(KeyFileBox, KeyFileRadio);
		}

		private void PasswordBox1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter)
				return;
			for (DependencyObject parent = this; parent != null; parent = VisualTreeHelper.GetParent(parent))
			{
				IWizard wizard = parent as IWizard;
				if (wizard != null)
				{
					e.Handled = true;
					wizard.NextPage();
					return;
				}
			}
		}
	}
}
