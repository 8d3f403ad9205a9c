/*
 * Base for the crypting workers. It keeps the shared WizardBaseData and cancels itself when that
 * data's IsAborted becomes true. It forwards the native status, message, cancel and wrong-password
 * callbacks to events, returning fixed defaults when no one subscribes. It attaches no DoWork
 * handler, so a subclass supplies the work.
 */
using System.ComponentModel;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.Interop.classes.tasks;
using System.Windows.Forms;

namespace PrivacyProtector.wizard.classes
{
	[System.ComponentModel.DesignerCategory("Code")]
	public class CryptingBackgroundWorker : AshBackgroundWorker, IShowMessageHandler, IStatusProgressMessagehandler, IGetCancelMessageHandler
	{
		private ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		public delegate int UpdateStatusEventHandler(object sender, Statustype nType, double fValue1, double fValue2, string sText);
		public event UpdateStatusEventHandler UpdateStatus;


		public delegate int ShowMessageEventHandler(object sender, int nButtonType, string sText1, string sText2, int nAdditionalParams);
		public event ShowMessageEventHandler ShowMessage;
		
		public delegate bool GetCancelMessageEventHandler();
		public event GetCancelMessageEventHandler GetCancel;

		public delegate string WrongPasswordEventHandler(object sender, ref int nResult, ref int nPasswordType, string sFileInArchive);
		public event WrongPasswordEventHandler WrongPasswordHandler;

		private WizardBaseData m_data;
		/// <summary>
		/// StatisticsManager keeps nothing itself (its totals live in PPApp), so the worker has its own
		/// and runs without the main window.
		/// </summary>
		protected readonly StatisticsManager m_Statistics = new StatisticsManager();

		public CryptingBackgroundWorker(WizardBaseData data)
		{
			m_data = data;
			m_data.PropertyChanged += data_PropertyChanged;
			WorkerSupportsCancellation = true;
		}

		/// <summary>
		/// Same abort-to-cancel link as the clean worker: only a change to true calls CancelAsync.
		/// </summary>
		private void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == WizardBaseData.IsAbortedPropertyName)
			{
				if (m_data.IsAborted)
				{
					CancelAsync();
				}
			}
		}

		/// <summary>
		/// This forwarder and handleStatusProgressMessage both return 0 when nothing is subscribed.
		/// </summary>
		public int showMessage(int nButtonType, string sText1, string sText2, int nAdditionalParams)
		{
			if (ShowMessage != null)
			{
				return ShowMessage(this, nButtonType, sText1, sText2, nAdditionalParams);
			}
			return 0;
		}

		public int handleStatusProgressMessage(Statustype nType, double fValue1, double fValue2, string sText)
		{
			if (UpdateStatus != null)
			{
				return UpdateStatus(this, nType, fValue1, fValue2, sText);
			}
            return 0;
		}

		/// <summary>
		/// No interface is declared for this method here; DecryptingBackgroundWorker declares
		/// IWrongPasswordHandler and inherits it. Without a subscriber, nResult and nPasswordType
		/// are left unchanged.
		/// </summary>
		public string handleWrongPassword(ref int nResult, ref int nPasswordType, string sFileInArchive)
		{
			if (WrongPasswordHandler != null)
			{
				return WrongPasswordHandler(this, ref nResult, ref nPasswordType, sFileInArchive);
			}
			return "";
		}

		/// <summary>
		/// With no subscriber this answers true, so every cancel query reads as a request to
		/// cancel.
		/// </summary>
		public bool getCancel()
		{
			if (GetCancel != null)
			{
				return GetCancel();
			}
			return true;
		}
	}
}
