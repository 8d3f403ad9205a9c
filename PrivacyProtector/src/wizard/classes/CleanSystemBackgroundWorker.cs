/*
 * Runs a system clean on a background thread against the shared CleanSystemData. DoWork clears the
 * data's queued tasks, then calls PPCleanerAppObject.DoClean with this worker as all three
 * callback handlers. It records statistics for cleaned objects and runs any admin tasks queued
 * through HandleTask. The cleaner's progress, state and enabled queries are forwarded to the
 * worker's events. Setting IsAborted to true on the data cancels the worker, and the outcome is
 * left in LastError, where a negative value means failure.
 */
using System;
using System.ComponentModel;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.Interop.classes.adminTasksCallbacks;
using PrivacyProtector.Interop.classes.tasks;
using PrivacyProtector.classes;

namespace PrivacyProtector.wizard.classes
{
	[System.ComponentModel.DesignerCategory("Code")]
	public class CleanSystemBackgroundWorker : AshBackgroundWorker, ICleanCallbackMessageHandler, IUpdateStateMessageHandler, IAdminTaskCallbackMessageHandler
	{
		private ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		public delegate int UpdateObjectProgressStateEventHandler(object sender, CleanerState state, int nUniqueId, string sText, double fValue, int nCount);
		public event UpdateObjectProgressStateEventHandler UpdateObjProgressState;

		public delegate bool ObjectCleanEnabledEventHandler(object sender, int nUniqueId);
		public event ObjectCleanEnabledEventHandler ObjectCleanEnabled;

		public delegate int UpdateObjectCleanStateEventHandler(object sender, int nUniqueId, CleanerResult nResult);
		public event UpdateObjectCleanStateEventHandler UpdateObjCleanState;
		
		private CleanSystemData m_data;


		public CleanSystemBackgroundWorker(CleanSystemData data)
		{
			m_data = data;
			WorkerSupportsCancellation = true;
			DoWork += CleanSystemBackgroundWorker_DoWork;
			m_data.PropertyChanged += data_PropertyChanged;
		}

		public struct StartParams
		{
			public PPCleanerAppObject cleanerAppObject;
		}

		/// <summary>
		/// Turns the shared abort flag into BackgroundWorker cancellation; setting the flag back to
		/// false does nothing here.
		/// </summary>
		private void data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == WizardBaseData.IsAbortedPropertyName)
			{
				if (m_data.IsAborted)
				{
					CancelAsync();
				}
			}
		}

		public int UpdateObjectProgressState(CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
		{
			if (UpdateObjProgressState != null)
			{
				return UpdateObjProgressState(this, state, nUniqueId, sText, fValue, nCount);
			}
			return 0;
		}

		public int UpdateObjectCleanState(int nUniqueId, CleanerResult nResult)
		{
			if (UpdateObjCleanState != null)
			{
				return UpdateObjCleanState(this, nUniqueId, nResult);
			}
			return 0;
		}

		/// <summary>
		/// With no subscriber, every object is reported as not enabled for cleaning.
		/// </summary>
		public bool IsObjectCleanEnabled(int nUniqueId)
		{
			if (ObjectCleanEnabled != null)
			{
				return ObjectCleanEnabled(this, nUniqueId);
			}
			return false;
		}

		private void CleanSystemBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			log.Info("CleanSystemBackgroundWorker_DoWork - started");
			// Clears an abort left from an earlier run. A CancelAsync that was already requested
			// still shows in CancellationPending and ends the run at the next check, before any
			// admin task is handled.
			m_data.IsAborted = false;

			if (CancellationPending)
			{
				return;
			}

			try
			{
				m_data.CleanTasksAndDeletedFiles();
				
				// LastError is not reset at the start of the run, so a negative value left from
				// before skips cleaning and is only logged.
				if (m_data.LastError >= 0)
				{
					log.Info("CleanSystemWorker - start cleaning process");
					// The worker must be started with a StartParams argument; any other argument
					// throws inside the try and ends as -100.
					StartParams startParams = (StartParams)e.Argument;
					PPCleanerAppObject cleanerAppObject = startParams.cleanerAppObject;
					int nCleanedObjects = 0;

					m_data.LastError = cleanerAppObject.DoClean(this, this, this, ref nCleanedObjects);
					log.Info("CleanSystemWorker - ended cleaning process result: " + m_data.LastError.ToString());
					// For example, 7 cleaned objects add 7 to the clean-system statistic with a
					// size of 0.
					if (nCleanedObjects > 0)
					{
						new StatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_clean_system,
						                                                         nCleanedObjects, 0);						
					}
				}
				if (m_data.LastError < 0)
                {
                    // data error!
                    log.Error("CleanSystemWorker - data error: " + m_data.LastError);
                }
            }
			catch (System.Exception)
			{
				m_data.LastError = -100; // data error
				log.Error("CleanSystemWorker - data error: " + m_data.LastError);
			}
			{
				// This block follows the catch, so queued admin tasks are handled whether cleaning
				// succeeded, failed or threw.
				int nDeletedFiles;	// ignore the number of deleted files
				int nAdminTaskResult = m_data.HandleAdminTasks(out nDeletedFiles);
				if (nAdminTaskResult < 0)
				{
					log.Error("CleanSystemWorker - could not prepare files to delete for next reboot");
					// HandleAdminTasks returns -555 when the admin tool result lies between -200
					// and -299; that case also sets IsAborted, which cancels this worker. Any
					// other failure becomes -200, replacing the cleaning result.
					if (nAdminTaskResult == -555)
					{
                        m_data.LastError = -555;
						m_data.IsAborted = true;	// abort to early to ask for delete other files
					}
					else
					{
                        m_data.LastError = -200;
					}
				}
			}
			log.Info("CleanSystemBackgroundWorker_DoWork - ended");
		}

		/// <summary>
		/// Admin tasks reported by the cleaner are only queued here; they run after DoClean
		/// returns.
		/// </summary>
		public void HandleTask(AdminTask task)
		{
			m_data.AddAdminTask(task);
		}
	}

}
