/*
 * Runs a background job that encrypts the files in the data object's ok-list into one archive and
 * can then delete the originals. The constructor keeps the shared EncryptionData, stores a flag
 * that blocks all deletion, and hooks the DoWork handler. That handler drives a PPEncoderObject
 * through Init, StartTask, SetPassword, SetBaseFolder, one AddFile per file, DoTask and DeInit,
 * storing each status code in LastError and stopping at the first failure. The worker is the
 * handler for the encoder and the delete calls, so reported admin tasks collect in the data
 * object. HandleAdminTasks processes them before the closing message is chosen from the final
 * LastError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Interop;

using Peru;

using Common;

using PrivacyProtector.Interop.classes;
using PrivacyProtector.Interop.classes.tasks;
using Common.Logging;

namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class EncryptingBackgroundWorker : CryptingBackgroundWorker, IDeleteProgressHandler, IAdminTaskCallbackMessageHandler
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        
        private EncryptionData m_Encryptiondata;
        /// <summary>
        /// When this is true, originals are kept even if DeleteOriginalFiles is set. It has no
        /// other effect in this class.
        /// </summary>
        private bool m_dontDeleteAnyFiles;

        public EncryptingBackgroundWorker(EncryptionData data, bool bDontDeleteAnyFiles)
            : base(data)
        {
            m_dontDeleteAnyFiles = bDontDeleteAnyFiles;
            m_Encryptiondata = data;
            DoWork += new DoWorkEventHandler(EncryptingBackgroundWorker_DoWork);
        }

        private void EncryptingBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // IsAborted is reset per run because it gates deletion below. From here on it is set
            // only by the AddFile loop.
            m_Encryptiondata.IsAborted = false;
            
            // A cancel before the start returns at once, with no admin tasks and no
            // st_FinishedEncoder message.
            if (CancellationPending)
            {
                return;
            }
            handleStatusProgressMessage(Statustype.st_InitializeEncoder, 0, 0, Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.Encryption.Initialize", "Initialize encryption..."));
            
            try
            {
                // This runs before the encoder can report admin tasks through HandleTask in this
                // run.
                m_Encryptiondata.CleanTasksAndDeletedFiles();

                log.Info("EncryptWorker starting");
                
                m_Encryptiondata.LastError = 0;
                if (!m_Encryptiondata.CheckEncryptionPossible())
                {
                    m_Encryptiondata.LastError = (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_ENCODER_NOTHING_TO_ENCODE;
                }

                if (m_Encryptiondata.LastError >= 0)
                {
                    using (PPEncoderObject theEncoder = PPApp.Instance.CreateEncoderObject())
                    {
                        log.Info("EncryptWorker encoder init");
                        // Init passes at >= 0, while every later step needs > 0. Each result
                        // overwrites LastError, so the first failure's code is the one kept.
                        m_Encryptiondata.LastError = theEncoder.Init(this, this, this, this);
                        if (m_Encryptiondata.LastError >= 0)
                        {
                            log.Info("EncryptWorker encoder start task");
                            // Unlike the mail worker, this passes MakeSelfExtract from the data
                            // through.
                            m_Encryptiondata.LastError = theEncoder.StartTask(m_Encryptiondata.DestinationUri, m_Encryptiondata.Compress, m_Encryptiondata.MakeSelfExtract, m_Encryptiondata.Verify);

                            if (m_Encryptiondata.LastError > 0)
                            {
                                string pass = m_Encryptiondata.ResultPassword;
                                log.Info("EncryptWorker encoder set password");

                                m_Encryptiondata.LastError = theEncoder.SetPassword(pass, m_Encryptiondata.PasswordType);

                                if (m_Encryptiondata.LastError > 0)
                                {
                                    m_Encryptiondata.LastError = theEncoder.SetBaseFolder(m_Encryptiondata.BaseUri);
                                    if (m_Encryptiondata.LastError > 0)
                                    {
                                        List<Peru.Uri> list = m_Encryptiondata.GetOutputFileListOk();
                                        log.Info("EncryptWorker encoder adding files: " + list.Count);

                                        // An empty list skips the loop, so LastError keeps the
                                        // positive SetBaseFolder result and DoTask still runs.
                                        for (int i = 0; i < list.Count; i++)
                                        {
                                            m_Encryptiondata.LastError = theEncoder.AddFile(list[i]);

                                            // IsAborted latches: once any AddFile returns
                                            // LIB_PP_E_USER_ABORTED, it stays true for the run and
                                            // blocks deletion of the originals.
                                            m_Encryptiondata.IsAborted = m_Encryptiondata.IsAborted || m_Encryptiondata.LastError == (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_USER_ABORTED;

                                            if (m_Encryptiondata.LastError <= 0)
                                            {
                                                break;
                                            }
                                        }
                                                                                
                                        if (m_Encryptiondata.LastError > 0)
                                        {

                                            log.Info("EncryptWorker encoder do task");

                                            m_Encryptiondata.LastError = theEncoder.DoTask();

                                            log.Info("EncryptWorker encoder do task result: " + m_Encryptiondata.LastError);
                                            // DeInit is called only when DoTask ran. On every
                                            // path, the using block still disposes the encoder.
                                            theEncoder.DeInit();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Zero counts as a failure as well: a LastError of 0 is logged as an error and
                    // gets no encrypt statistics.
                    if (m_Encryptiondata.LastError <= 0)
                    {
                        log.Error("EncryptWorker error: " + m_Encryptiondata.LastError);
                    }

                    if (m_Encryptiondata.LastError >= 1)
                    {
                        m_Statistics.UpdateStatistic(StatisticsManager.StatisticType.st_encrypt_files, m_Encryptiondata.GetOutputFileListOkCount(), m_Encryptiondata.GetOutputFileListOkSize());
                    }

                    // Deletion requires success, no abort seen during AddFile, the
                    // DeleteOriginalFiles choice, and no block from the constructor flag.
                    if (!m_Encryptiondata.IsAborted && m_Encryptiondata.LastError > 0 && m_Encryptiondata.DeleteOriginalFiles && !m_dontDeleteAnyFiles)
                    {
                        bool wipe = m_Encryptiondata.WipeFilesChecked;
                        bool reboot = m_Encryptiondata.RebootChecked;

                        List<Peru.Uri> filesok = m_Encryptiondata.GetOutputFileListOk();
                        log.Info("EncryptWorker encoder delete files: " + filesok.Count);
                        for (int i = filesok.Count - 1; i >= 0; i--)
                        {
                            int result = PPApp.Instance.HandleDeleteFile(filesok[i], wipe, reboot, this);
                            // Files are walked in reverse order. -2 is not recorded, while other
                            // negative results record the path with the reboot flag.
                            if (result < 0 && result != -2)
                            {
                                m_Encryptiondata.AddDeleteProblemFileUri(filesok[i], reboot);
                            }
                        }

                        List<Peru.Uri> foldersok = m_Encryptiondata.GetOutputFolderListOk();
                        log.Info("EncryptWorker encoder delete folders: " + foldersok.Count);
                        for (int i = foldersok.Count - 1; i >= 0; i--)
                        {
                            // Folders follow the files in reverse order. The wipe setting is not
                            // passed, and the -2 rule is the same.
                            int result = PPApp.Instance.HandleDeleteFolder(foldersok[i], false, true, reboot, this);
                            if (result < 0 && result != -2)
                            {
                                m_Encryptiondata.AddDeleteProblemFileUri(foldersok[i], reboot);
                            }
                        }

                        // This uses the full ok-list count and size, regardless of recorded
                        // problem files.
                        m_Statistics.UpdateStatistic(StatisticsManager.StatisticType.st_delete_files, m_Encryptiondata.GetOutputFileListOkCount(), m_Encryptiondata.GetOutputFileListOkSize());
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and taken as an error; execution continues to the admin tasks and the
                // final message.
                log.Exception(ex);
                // Any exception leaves LastError at -100, which selects the error text below.
                m_Encryptiondata.LastError = -100;
            }

            int nDeletedFiles;
            // This runs after success, failure or an exception alike. A negative result sets
            // LastError to -555, and because the message is chosen afterwards, that turns the
            // final text into the error text.
            int admintasksresult = m_Encryptiondata.HandleAdminTasks(out nDeletedFiles);

            if (admintasksresult < 0)
            {
                log.Error("EncryptWorker - could not prepare files to delete for next reboot");
                m_Encryptiondata.LastError = -555;
            }

            string finishmsg = Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.Encryption.YourDataIsSecurelyEncrypted", "Your data is now encrypted securely.");

            // Any value below 1, including -100 and -555, gives the error text.
            // LIB_PP_E_USER_ABORTED alone gets the aborted text.
            if (m_Encryptiondata.LastError < 1)
            {
                finishmsg = Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.Encryption.FinishedError", "Encryption finished with error.");
                if (m_Encryptiondata.LastError == (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_USER_ABORTED)
                {
                    finishmsg = Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.AbortedByUser", "Process aborted by user.");
                }
            }
            // This always reports st_FinishedEncoder at 1 of 1. The outcome is carried by
            // finishmsg and LastError.
            handleStatusProgressMessage(Statustype.st_FinishedEncoder, 1, 1, finishmsg);
        }

        #region IDeleteProgressHandler Members

        /// <summary>
        /// It ignores its arguments and returns 0 for every deletion progress report sent to this
        /// handler.
        /// </summary>
        public int UpdateDeletionProgress(DeleteStatustype state, string sActualFileName, double fValue)
        {
            return 0;
        }

        #endregion

        #region IAdminTaskCallbackMessageHandler Members

        public void HandleTask(AdminTask task)
        {
            // Tasks collected here are processed by HandleAdminTasks near the end of DoWork.
            m_Encryptiondata.AddAdminTask(task);
        }
 
        #endregion
 

    }
}
