/*
 * Runs the wizard's system-clean step on a background thread and records the outcome in the shared
 * CleanSystemData. The caller starts the worker with a StartParams that holds the cleaner object
 * and the clean flags. DoWork passes them to DoClean together with this worker, which acts as the
 * progress handler, and stores the returned code in LastError. Progress calls are relayed through
 * UpdateObjectProgressState to any UpdateObjProgressState subscriber. A non-negative result is
 * added to the clean statistic, while a negative result, or any exception, is logged as an error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PrivacyProtector.classes;
using Ash.Windows;
using System.ComponentModel;
using PrivacyProtector.Interop.classes;
using Common.Logging.Interfaces;
using Common.Logging.Factories;
using Common.Logging.Configuration;
using Ash_Lang2.Interop;
using Peru.Interop.classes;
using Common.Logging.Classes;

namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class CleanSystemBackgroundWorker : Common.AshBackgroundWorker, IUpdateStateMessageHandler
    {
        /// <summary>
        /// Must be the RunWorkerAsync argument: DoWork unboxes it inside the try block, so a null
        /// or different argument ends as LastError -100.
        /// </summary>
        public struct StartParams
        {
            public PPCleanerAppObject cleanerAppObject;
            public InteropTypes.CLEANER_SCAN_CLEAN_FLAGS flags;
        }

        public delegate int UpdateObjectProgressStateEventHandler(
            object sender, CleanerState state, int nUniqueId, string sText, double fValue, int nCount);
        public event UpdateObjectProgressStateEventHandler UpdateObjProgressState;

        ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        CleanSystemData m_data;

        public CleanSystemBackgroundWorker(CleanSystemData data)
        {
            m_data = data;
            this.WorkerSupportsCancellation = true;

            DoWork += new DoWorkEventHandler(CleanSystemBackgroundWorker_DoWork);
        }

        /// <summary>
        /// Turns an abort flagged on the shared data into a cancellation request; other property
        /// changes are ignored.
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

        /// <summary>
        /// Progress entry point for the cleaner, which gets this worker in DoClean: it relays the
        /// values unchanged and returns the subscriber's answer, or 0 when there is no subscriber.
        /// </summary>
        public int UpdateObjectProgressState(
            CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
        {
            if (UpdateObjProgressState != null)
            {
                return UpdateObjProgressState(this, state, nUniqueId, sText, fValue, nCount);
            }

            return 0;
        }

        void CleanSystemBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Clears any abort left from an earlier run; returning on a pending cancellation
            // leaves LastError as it was.
            m_data.IsAborted = false;
            if (CancellationPending) return;

            try
            {
                log.Info("cleaning system");
                StartParams startParams = (StartParams)e.Argument;
                PPCleanerAppObject cleanerAppObj = startParams.cleanerAppObject;
                InteropTypes.CLEANER_SCAN_CLEAN_FLAGS flags = startParams.flags;

                // A negative LastError from an earlier step skips cleaning, so that error remains
                // the result.
                if (m_data.LastError >= 0)
                {
                    log.Info("cleaning system - do clean");
                    m_data.LastError = cleanerAppObj.DoClean(flags, this);
                    log.Info("cleaning system - result: " + m_data.LastError.ToString());

                    if (m_data.LastError >= 0)
                    {
                        // The non-negative result counts as cleaned items, e.g. 12 raises the
                        // stored clean count by 12; clean has no data-size key, so the size 0 is
                        // not stored.
                        MainWindow.Instance.GetStatisticsManager().UpdateStatistic(
                            StatisticsManager.StatisticType.st_clean_system, m_data.LastError, 0);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception becomes the fixed code -100, which the check below then logs.
                m_data.LastError = -100;
            }

            if (m_data.LastError < 0)
            {
                log.Error("cleaning system last error: " + m_data.LastError.ToString());
            }
        }
    }
}
