using System.Windows.Controls;
using Common;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.pages
{
	/// <summary>
	/// Recipient and subject of the mail that carries the container.
	/// </summary>
	public partial class MailSettingsPage : UserControl, IWizardPage
	{
		private EncryptionMailData m_data;

		public MailSettingsPage(EncryptionMailData data)
		{
			m_data = data;
			InitializeComponent();
			DataContext = data;
		}

		public IWizardPage Next { get; set; }
		public IWizardPage Prev { get; set; }

		public string HelpTopic
		{
			get { return "mailsettings"; }
		}

		public void OnEnter(bool nextPage)
		{
			stepControl.setStep(m_data.MailSettingsPageNumber, m_data.TotalPageNumbers);
			stepControl.StepDescription = m_data.MailSettingsPageDescription;
		}

		public void OnEntered(bool nextPage)
		{
		}

		public void OnLeave(bool nextPage)
		{
		}

		/// <summary>
		/// Recipient and subject may stay empty: the mail program asks for them.
		/// </summary>
		public bool CanLeavePage(bool nextPage)
		{
			return true;
		}
	}
}
