using System;
using System.ComponentModel;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common;
using Common.Wizard.Interfaces;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.pages
{
	/// <summary>
	/// Runs the wizard's background worker (encrypt, encrypt and mail, decrypt, delete) when it is
	/// entered, shows its status and progress, and the result when it ends.
	/// </summary>
	public partial class CryptingStatusPage : UserControl, IAbortableWizardPage
	{
		private StatusPageData m_data;
		private CryptingBackgroundWorker m_worker;
		private Constants.OnProgressHandler m_progressHandlers;
		private bool m_bRunning;
		private bool m_bWrongPassword;
		// the file being worked on and the number of files, for the progress of one file
		private double m_fItem;
		private double m_fItemCount;

		public CryptingStatusPage(StatusPageData data)
		{
			m_data = data;
			InitializeComponent();
			DataContext = data;
		}

		/// <summary>
		/// The worker run when the page is entered.
		/// </summary>
		public CryptingBackgroundWorker BackgroundWorker
		{
			get { return m_worker; }
			set
			{
				m_worker = value;
				m_worker.UpdateStatus += worker_UpdateStatus;
				m_worker.ShowMessage += worker_ShowMessage;
				m_worker.GetCancel += () => m_data.IsAborted;
				m_worker.WrongPasswordHandler += worker_WrongPassword;
				m_worker.RunWorkerCompleted += worker_RunWorkerCompleted;
			}
		}

		/// <summary>
		/// On success the wizard moves to the next page by itself.
		/// </summary>
		public bool AutoAdvanceToNextPage { get; set; }

		public IWizardPage Next { get; set; }
		public IWizardPage Prev { get; set; }
		public WeakReference ParentWizard { get; set; }

		public string HelpTopic
		{
			get { return "status"; }
		}

		public bool IsAborted
		{
			get { return m_data.IsAborted; }
		}

		public event Constants.OnProgressHandler ProgressChange
		{
			add { m_progressHandlers += value; }
			remove { m_progressHandlers -= value; }
		}

		private IWizard Wizard
		{
			get { return ParentWizard == null ? null : ParentWizard.Target as IWizard; }
		}

		private void raiseProgress(Constants.ProgressState state)
		{
			if (m_progressHandlers != null && Wizard != null)
				m_progressHandlers(Wizard, this, state);
		}

		/// <summary>
		/// Not onward while the job runs. Backward yes: the wizard asks this before it passes its
		/// abort on to the page, and its Back button is off while the job runs.
		/// </summary>
		public bool CanLeavePage(bool nextPage)
		{
			return !m_bRunning || !nextPage;
		}

		public void OnEnter(bool nextPage)
		{
			stepControl.setStep(m_data.CryptStatusPageNumber, m_data.TotalPageNumbers);
			stepControl.StepDescription = m_data.CryptStatusPageDescription;
		}

		public void OnEntered(bool nextPage)
		{
			if (!nextPage || m_worker == null || m_worker.IsBusy)
				return;
			StatusText.Text = "";
			ItemText.Text = "";
			StatusProgress.Value = 0;
			m_fItem = 0;
			m_fItemCount = 0;
			m_bWrongPassword = false;
			m_bRunning = true;
			// no other job and no closing while this one runs
			MainWindow.Instance.DisableMainMenu();
			raiseProgress(Constants.ProgressState.InProgress);
			m_worker.RunWorkerAsync();
		}

		public void OnLeave(bool nextPage)
		{
		}

		public void AbortProcess()
		{
			if (m_bRunning && MainWindow.Instance.AskForCancel())
				m_data.IsAborted = true;
		}

		/// <summary>
		/// Called on the worker's thread; the page is updated without waiting.
		/// </summary>
		private int worker_UpdateStatus(object sender, Statustype nType, double fValue1, double fValue2, string sText)
		{
			Dispatcher.BeginInvoke((Action)(() =>
			{
				switch (nType)
				{
					case Statustype.st_DoProgress:
						if (fValue2 > 0 && m_fItemCount > 0)
							StatusProgress.Value = (m_fItem + fValue1 / fValue2) / m_fItemCount;
						break;
					case Statustype.st_BeginAction:
					case Statustype.st_EndAction:
						if (fValue2 > 0)
						{
							m_fItem = fValue1;
							m_fItemCount = fValue2;
							StatusProgress.Value = fValue1 / fValue2;
						}
						if (sText != null)
							ItemText.Text = sText;
						break;
					default:
						if (fValue2 > 0)
							StatusProgress.Value = fValue1 / fValue2;
						if (sText != null)
							StatusText.Text = sText;
						break;
				}
			}));
			return 0;
		}

		private int worker_ShowMessage(object sender, int nButtonType, string sText1, string sText2, int nAdditionalParams)
		{
			int result = 0;
			Dispatcher.Invoke((Action)(() =>
			{
				result = MainWindow.Instance.ShowMfcMessage(nButtonType, sText1, sText2, nAdditionalParams);
			}));
			return result;
		}

		/// <summary>
		/// The password does not open the container: the user is told so and can go back to enter
		/// another one; the run ends without a retry.
		/// </summary>
		private string worker_WrongPassword(object sender, ref int nResult, ref int nPasswordType, string sFileInArchive)
		{
			m_bWrongPassword = true;
			MainWindow.Instance.ShowThreadedMessage(
				Lang._("PrivacyProtector.wizard.Decrypting.WrongPassword.Text", "The password is wrong. Go back and enter the password the data was encrypted with."),
				Lang._("PrivacyProtector.wizard.Decrypting.WrongPassword.Caption", "Wrong password"),
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			return "";
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			m_bRunning = false;
			MainWindow.Instance.EnableMainMenu();
			bool bSuccess = m_data.LastError >= 0 && !m_data.IsAborted;
			if (m_bWrongPassword)
				StatusText.Text = Lang._("PrivacyProtector.wizard.Decrypting.WrongPassword.Caption", "Wrong password");
			StatusProgress.Value = bSuccess ? 1 : StatusProgress.Value;
			raiseProgress(Constants.ProgressState.Finished);

			m_data.HandleDeleteProblemFiles();
			if (!bSuccess)
				return;
			if (AutoAdvanceToNextPage && Next != null && Wizard != null)
			{
				Wizard.NextPage();
				return;
			}
			MainWindow.Instance.ShowMessageOpenFolder(m_data.FinishedSuccessMessage, m_data.FinishedSuccessCaption, ResultFolder,
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, 0);
		}

		/// <summary>
		/// The folder the result can be opened in; none for mail and delete.
		/// </summary>
		protected virtual Peru.Uri ResultFolder
		{
			get { return m_data is EncryptionMailData ? null : m_data.DestinationFolderUri; }
		}
	}
}
