/*
 * Runs the burn worker when the page is entered going forward, shows its percentage in the
 * progress bar, and turns the data's LastError into a status text when it completes. While the job
 * runs, the main menu is disabled and the wizard is told InProgress; completion undoes both and
 * reports Finished. Aborting only records a flag in the shared data, after the user confirms.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common;
using Common.Wizard.Interfaces;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.pages
{
	/// <summary>
	/// Last page of the encrypt-and-burn wizard: burns the container to the selected disc.
	/// </summary>
	public partial class BurnStatusPage : UserControl, IAbortableWizardPage
	{
		private EncryptionBurnDiscData m_data;
		private BurnDataDiscWorker m_worker;
		private Constants.OnProgressHandler m_progressHandlers;
		/// <summary>
		/// Set just before the worker starts and cleared first thing on completion; CanLeavePage
		/// and AbortProcess read it.
		/// </summary>
		private bool m_bRunning;

		public BurnStatusPage(EncryptionBurnDiscData data)
		{
			m_data = data;
			InitializeComponent();
			DataContext = data;
		}

		public BurnDataDiscWorker BackgroundWorker
		{
			get { return m_worker; }
			set
			{
				m_worker = value;
				// The bar takes the worker's reported percentage as is, so its range must match
				// the 0 to 100 the worker reports.
				m_worker.ProgressChanged += (s, e) => StatusProgress.Value = e.ProgressPercentage;
				m_worker.RunWorkerCompleted += worker_RunWorkerCompleted;
			}
		}

		public IWizardPage Next { get; set; }
		public IWizardPage Prev { get; set; }
		public WeakReference ParentWizard { get; set; }

		public string HelpTopic
		{
			get { return "burnstatus"; }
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

		private void raiseProgress(Constants.ProgressState state)
		{
			// The wizard is held weakly; once it is collected or was never set, no progress is
			// raised.
			IWizard wizard = ParentWizard == null ? null : ParentWizard.Target as IWizard;
			if (m_progressHandlers != null && wizard != null)
				m_progressHandlers(wizard, this, state);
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
			stepControl.setStep(m_data.BurnStatusPageNumber, m_data.TotalPageNumbers);
			stepControl.StepDescription = m_data.BurnStatusPageDescription;
		}

		public void OnEntered(bool nextPage)
		{
			// Runs only on forward entry with a worker that is idle, so coming back to the page or
			// entering twice never starts a second run.
			if (!nextPage || m_worker == null || m_worker.IsBusy)
				return;
			StatusProgress.Value = 0;
			StatusText.Text = Lang._("PrivacyProtector.wizard.Burn.Running", "Burning the encrypted data...");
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
			// Only sets IsAborted in the data, and only if the user confirms; the worker is not
			// cancelled here.
			if (m_bRunning && MainWindow.Instance.AskForCancel())
				m_data.IsAborted = true;
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			m_bRunning = false;
			MainWindow.Instance.EnableMainMenu();
			// 0 is success and -1 is a user abort; every other code gets the generic burn error
			// text.
			if (m_data.LastError == 0)
				StatusText.Text = m_data.FinishedSuccessMessage;
			else if (m_data.LastError == (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_USER_ABORTED)
				StatusText.Text = Lang._("PrivacyProtector.wizard.AbortedByUser", "Process aborted by user.");
			else
				StatusText.Text = Lang._("PrivacyProtector.wizard.Burn.FinishedError", "The disc could not be burned.");
			raiseProgress(Constants.ProgressState.Finished);
			// Runs on every outcome, before the success message box, so it does not wait for that
			// box to close.
			m_data.HandleDeleteProblemFiles();
			if (m_data.LastError == 0)
				MainWindow.Instance.ShowMessage(m_data.FinishedSuccessMessage, m_data.FinishedSuccessCaption,
					System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, 0);
		}
	}
}
