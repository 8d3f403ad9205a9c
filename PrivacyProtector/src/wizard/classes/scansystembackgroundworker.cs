/*
 * Runs the wizard's system-scan step on a background thread and keeps its result in the shared
 * CleanSystemData. The constructor subscribes to the data's PropertyChanged, so setting IsAborted
 * there requests cancellation of this worker. DoWork takes the cleaner object from StartParams,
 * calls DoScan with this worker as the progress handler and stores the returned code in LastError.
 * A non-negative code is added to the scan statistic, and a negative one is logged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using Common.Logging.Interfaces;
using Ash_Lang2.Interop;
using Common.Logging.Classes;

namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class ScanSystemBackgroundWorker : Common.AshBackgroundWorker, IUpdateStateMessageHandler
    {
        /// <summary>
        /// Must be the RunWorkerAsync argument; a null or different argument fails to unbox inside
        /// the try block and ends as LastError -100.
        /// </summary>
        public struct StartParams
        {
            public PPCleanerAppObject cleanerAppObject;
        }

        public delegate int UpdateObjectProgressStateEventHandler(
            object sender, CleanerState state, int nUniqueId, string sText, double fValue, int nCount);
        public event UpdateObjectProgressStateEventHandler UpdateObjProgressState;

        ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        CleanSystemData m_data;

        //######################################################################

        public ScanSystemBackgroundWorker(CleanSystemData data)
        {
            m_data = data;
            this.WorkerSupportsCancellation = true;

            DoWork += new DoWorkEventHandler(ScanSystemBackgroundWorker_DoWork);
            // This subscription keeps the data referencing the worker for as long as the data
            // lives.
            m_data.PropertyChanged += data_PropertyChanged;
        }

        //######################################################################

        void data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to IsAborted that leaves it true cancels; resetting it to false in
            // DoWork also raises this event but does nothing.
            if (e.PropertyName == WizardBaseData.IsAbortedPropertyName)
            {
                if (m_data.IsAborted)
                {
                    CancelAsync();
                }
            }
        }

        //######################################################################

        public int UpdateObjectProgressState(
            CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
        {
            if (UpdateObjProgressState != null)
            {
                return UpdateObjProgressState(this, state, nUniqueId, sText, fValue, nCount);
            }

            return 0;
        }

        //######################################################################

        void ScanSystemBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Cancellation is checked only here, before the scan starts; once DoScan runs, this
            // method does not check for it again.
            m_data.IsAborted = false;
            if (CancellationPending) return;

            try
            {
                log.Info("scanning system");
                StartParams startParams = (StartParams)e.Argument;
                PPCleanerAppObject cleanerAppObj = startParams.cleanerAppObject;

                // A negative LastError left by an earlier step skips the scan and stays as the
                // result.
                if (m_data.LastError >= 0)
                {
                    log.Info("scanning system - do scan");
                    m_data.LastError = cleanerAppObj.DoScan(this);
                    log.Info("scanning system - result: " + m_data.LastError.ToString());

                    if (m_data.LastError >= 0)
                    {
                        // A fresh StatisticsManager is enough because it keeps no state; the
                        // result, e.g. 7, is added as the number of found violations.
                        new StatisticsManager().UpdateStatistic(
                            StatisticsManager.StatisticType.st_scan_system, m_data.LastError, 0);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including a bad start argument, is turned into -100.
                m_data.LastError = -100;
            }

            if (m_data.LastError < 0)
            {
                log.Error("scanning system last error: " + m_data.LastError.ToString());
            }
        }

        //######################################################################
    }
}
