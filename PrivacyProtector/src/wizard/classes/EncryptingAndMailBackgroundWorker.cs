/*
 * Runs a background job that encrypts the files in the data object's ok-list into one archive, can
 * delete the originals, and then sends the archive as an attachment through Mailer with a
 * localized note. The constructor keeps the shared EncryptionMailData and hooks the DoWork
 * handler. That handler drives a PPEncoderObject through Init, StartTask, SetPassword,
 * SetBaseFolder, one AddFile per file, DoTask and DeInit. Each step's status code is written into
 * LastError, and the chain stops at the first failing step. The worker is passed as the handler to
 * the encoder and the delete calls, so admin tasks they report collect in the data object and
 * HandleAdminTasks processes them after the main work.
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
using Common.Mailer;

using PrivacyProtector.Interop.classes;
using PrivacyProtector.Interop.classes.tasks;

using Common.Logging;


namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// DesignerCategory("Code") makes Visual Studio open this component class in the code editor
    /// instead of the component designer.
    /// </summary>
    [DesignerCategory("Code")]
    public class EncryptingAndMailBackgroundWorker : CryptingBackgroundWorker, IDeleteProgressHandler, IAdminTaskCallbackMessageHandler
    {

        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        
        /// <summary>
        /// This is the same object handed to the base constructor, kept here with its mail-specific
        /// type so that recipient, subject and destination can be reached.
        /// </summary>
        private EncryptionMailData m_Encryptiondata;
        
        public EncryptingAndMailBackgroundWorker(EncryptionMailData data)
            : base(data)
        {
            m_Encryptiondata = data;
            // BackgroundWorker runs DoWork on a thread-pool thread after RunWorkerAsync, so the
            // handler reports to the wizard through handleStatusProgressMessage rather than
            // touching UI directly.
            DoWork += new DoWorkEventHandler(EncryptingAndMailBackgroundWorker_DoWork);
        }

        private void EncryptingAndMailBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // IsAborted is reset on every run because it is one of the conditions that gate
            // deletion of the originals further down.
            m_Encryptiondata.IsAborted = false;
            
            // A cancel requested before the start returns at once. No admin tasks run and no
            // st_FinishedMail message is sent for this run.
            if (CancellationPending)
            {
                return;
            }

            handleStatusProgressMessage(Statustype.st_InitializeEncoder, 0, 0, Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.Encrypting.Initialize", "Initialize encryption..."));

            string finishmsg = Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.EncryptAndSendMail.FinishedSuccess", "The encryption and sending the mail has been successful.");

            try
            {
                // This is called before the encoder exists, so it runs ahead of any HandleTask or
                // AddDeleteProblemFileUri call made in this run.
                m_Encryptiondata.CleanTasksAndDeletedFiles();

                log.Info("EncryptAndMailWorker starting");
                
                // LastError carries the status of the whole run: each step below overwrites it,
                // and the following step checks its sign before going on.
                m_Encryptiondata.LastError = 0;
                if (!m_Encryptiondata.CheckEncryptionPossible())
                {
                    m_Encryptiondata.LastError = (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_ENCODER_NOTHING_TO_ENCODE;
                }

                if (m_Encryptiondata.LastError >= 0)
                {
                    // The using block disposes the encoder even when a step fails or throws.
                    // DeInit is reached only after DoTask has run.
                    using (PPEncoderObject theEncoder = PPApp.Instance.CreateEncoderObject())
                    {
                        log.Info("EncryptAndMailWorker encoder init");

                        
                        // The worker is passed for all four handler parameters, so the callbacks
                        // the encoder raises are served by this object and its base class.
                        m_Encryptiondata.LastError = theEncoder.Init(this, this, this, this);
                        // Init counts as passed at >= 0, while every later encoder step needs > 0.
                        // The first check that fails skips the rest of the chain, and control
                        // falls through to the result handling below.
                        if (m_Encryptiondata.LastError >= 0)
                        {
                            log.Info("EncryptAndMailWorker encoder start task");

                            // The third argument is fixed to false here, whereas the plain
                            // encryption worker passes MakeSelfExtract from its data.
                            m_Encryptiondata.LastError = theEncoder.StartTask(m_Encryptiondata.DestinationUri, m_Encryptiondata.Compress, false, m_Encryptiondata.Verify);

                            if (m_Encryptiondata.LastError > 0)
                            {
                                string pass = m_Encryptiondata.ResultPassword;
                                log.Info("EncryptAndMailWorker set password");

                                m_Encryptiondata.LastError = theEncoder.SetPassword(pass, m_Encryptiondata.PasswordType);

                                if (m_Encryptiondata.LastError > 0)
                                {
                                    // The order is fixed: password, then base folder, then the
                                    // files.
                                    m_Encryptiondata.LastError = theEncoder.SetBaseFolder(m_Encryptiondata.BaseUri);
                                    
                                    if (m_Encryptiondata.LastError > 0)
                                    {
                                        List<Peru.Uri> list = m_Encryptiondata.GetOutputFileListOk();
                                        log.Info("EncryptAndMailWorker adding files: " + list.Count);

                                        // The first AddFile result <= 0 stops the loop and leaves
                                        // that code in LastError. With an empty list the loop does
                                        // nothing, LastError keeps the positive SetBaseFolder
                                        // result, and DoTask still runs.
                                        for (int i = 0; i < list.Count; i++)
                                        {
                                            m_Encryptiondata.LastError = theEncoder.AddFile(list[i]);

                                            if (m_Encryptiondata.LastError <= 0)
                                            {
                                                break;
                                            }
                                        }

                                        if (m_Encryptiondata.LastError > 0)
                                        {
                                            log.Info("EncryptAndMailWorker do task");

                                            // The DoTask result replaces LastError before DeInit,
                                            // so it decides success for everything after this
                                            // point.
                                            m_Encryptiondata.LastError = theEncoder.DoTask();
                                            theEncoder.DeInit();

                                            log.Info("EncryptAndMailWorker do task result: " + m_Encryptiondata.LastError);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A cancel seen after the encoder block returns here. Deletion, mail, admin
                    // tasks and the final status message are all skipped.
                    if (CancellationPending)
                    {
                        return;
                    }

                    // Any result below 1 selects the generic error text. LIB_PP_E_USER_ABORTED
                    // alone gets the aborted text instead.
                    if (m_Encryptiondata.LastError < 1)
                    {
                        log.Info("EncryptAndMailWorker user aborted process");
                        finishmsg = Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.EncryptAndSendMail.FinishedError", "Data encryption has ended with an error.");
                        if (m_Encryptiondata.LastError == (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_USER_ABORTED)
                        {
                            finishmsg = Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.AbortedByUser", "Process aborted by user.");
                        }
                    }
                    else
                    {
                        // The count and size come from the ok-list of output files, not from
                        // anything DoTask returns.
                        m_Statistics.UpdateStatistic(StatisticsManager.StatisticType.st_encrypt_files, m_Encryptiondata.GetOutputFileListOkCount(), m_Encryptiondata.GetOutputFileListOkSize());
                    }

                    // Originals are deleted only after a successful encoding, when
                    // DeleteOriginalFiles is set and IsAborted is false.
                    if (!m_Encryptiondata.IsAborted && m_Encryptiondata.LastError > 0 && m_Encryptiondata.DeleteOriginalFiles)
                    {
                        log.Info("EncryptAndMailWorker deleting original files");
                        bool wipe = m_Encryptiondata.WipeFilesChecked;
                        bool reboot = m_Encryptiondata.RebootChecked;

                        List<Peru.Uri> filesok = m_Encryptiondata.GetOutputFileListOk();
                        // Files are walked from the last entry to the first. A result of -2 is not
                        // recorded. Any other negative result records the path together with the
                        // reboot flag.
                        for (int i = filesok.Count - 1; i >= 0; i--)
                        {
                            int result = PPApp.Instance.HandleDeleteFile(filesok[i], wipe, reboot, this);
                            if (result < 0 && result != -2)
                            {
                                m_Encryptiondata.AddDeleteProblemFileUri(filesok[i], reboot);
                            }
                        }

                        log.Info("EncryptAndMailWorker deleting original folders");
                        List<Peru.Uri> foldersok = m_Encryptiondata.GetOutputFolderListOk();
                        for (int i = foldersok.Count - 1; i >= 0; i--)
                        {
                            // Folders are handled after all files, again in reverse order. The
                            // wipe setting is not passed here, and the same -2 rule applies.
                            int result = PPApp.Instance.HandleDeleteFolder(foldersok[i], false, true, reboot, this);
                            if (result < 0 && result != -2)
                            {
                                m_Encryptiondata.AddDeleteProblemFileUri(foldersok[i], reboot);
                            }
                        }

                        // The statistic uses the full ok-list count and size, even when some
                        // deletions were recorded as problem files.
                        m_Statistics.UpdateStatistic(StatisticsManager.StatisticType.st_delete_files, m_Encryptiondata.GetOutputFileListOkCount(), m_Encryptiondata.GetOutputFileListOkSize());
                    }
                    // The deletion results do not change LastError, so mail is prepared whenever
                    // encryption succeeded.
                    if (m_Encryptiondata.LastError > 0)
                    {
                        log.Info("EncryptAndMailWorker preparing mail");
                        handleStatusProgressMessage(Statustype.st_StartMail, 0, 0, Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.SendingMail.Initialize", "Initialize mail..."));

                        Mailer mail = new Mailer();

                        mail.AddTORecipient(m_Encryptiondata.RecipientString);
                        mail.SetSubject(m_Encryptiondata.SubjectString);

                        // Mailer takes a System.Uri, so the Peru.Uri is converted through its
                        // string form. If that string is not a valid absolute URI, the System.Uri
                        // constructor throws and control lands in the catch below.
                        System.Uri DestinationFileUrl = new System.Uri(m_Encryptiondata.DestinationUri.ToString());
                        mail.AddAttachmentFile(DestinationFileUrl);

                        // The template has two placeholders. %FOOTER% is filled first with a
                        // separator line and a localized footer carrying the application name and
                        // a download link. %ATTACHMENTS% then gets only the archive's file name.
                        string maildesc = Ash_Lang2.Interop.Lang._("PrivacyProtector.pictureEmail.note", "Your e-mail is ready to be sent including the following attachments:\n\n%ATTACHMENTS%\nPlease note: To protect against computer viruses, e-mail programs may prevent sending or receiving certain types of file attachments. Check your e-mail security settings to determine how attachments are handled.%FOOTER%");
                                        
                                       
                        String footer = "\n\n\n------------\n";
                        footer += 
                            Ash_Lang2.Interop.Lang._("PrivacyProtector.Emailfooter", "The attachment was encrypted with %PRODUCTNAME%.\nYou can download it for free at %LINK%");
                        // The footer's own placeholders are replaced before the footer is inserted
                        // into the note.
                        footer = footer.Replace("%PRODUCTNAME%", Codeman.ApplicationName);
                        footer = footer.Replace("%LINK%", "http://www.vendor.example/privacy-protector");
                        maildesc = maildesc.Replace("%FOOTER%", footer);

                        string filename = m_Encryptiondata.DestinationUri.Filename;
                        maildesc = maildesc.Replace("%ATTACHMENTS%", filename);
                        mail.SetNote(maildesc);

                        // A cancel requested while the mail was being prepared skips Send and
                        // reports the run as aborted by the user.
                        if (!CancellationPending)
                        {
                            m_Encryptiondata.LastError = mail.Send();

                            // Every Mailer result other than success is mapped to
                            // LIB_PP_E_SENDING_MAIL. The Mailer's own code reaches only the error
                            // log.
                            if (m_Encryptiondata.LastError != (int)Mailer.LIB_MAIL_MESSAGES.LIB_MAIL_MSG_SUCCESS)
                            {
                                log.Error("EncryptAndMailWorker could not send mail: " + m_Encryptiondata.LastError);
                                finishmsg = Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.StatusPage.MailError.CouldNotBeSent", "The mail could not be sent");
                                m_Encryptiondata.LastError = (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_SENDING_MAIL;
                            }
                            else
                            {
                                // On success, one mailed file is counted with the archive's size
                                // on disk.
                                long totalsize = Peru.System.GetFileSize(m_Encryptiondata.DestinationUri);
                                m_Statistics.UpdateStatistic(StatisticsManager.StatisticType.st_mail_files, 1, totalsize);
                            }

                            log.Info("Result of sending email: " + m_Encryptiondata.LastError);
                        }
                        else
                        {
                            finishmsg = Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.AbortedByUser", "Process aborted by user.");
                            m_Encryptiondata.LastError = (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_USER_ABORTED;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and taken as an error. The admin tasks below still run.
                log.Exception(ex);
                finishmsg = Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.EncryptAndSendMail.FinishedError", "Data encryption has ended with an error.");
                // -100 is the value set for any exception. Because it is not positive, no later
                // check treats the run as successful.
                m_Encryptiondata.LastError = -100;
            }

            int nDeletedFiles;
            // This runs on every path that reaches it, including after an exception, and processes
            // the tasks gathered through HandleTask. A negative result replaces LastError with
            // -555 even after a success, but finishmsg was already chosen above and is not changed
            // here.
            int admintasksresult = m_Encryptiondata.HandleAdminTasks(out nDeletedFiles);

            if (admintasksresult < 0)
            {
                log.Error("EncryptAndMailWorker - could not prepare files to delete for next reboot");
                m_Encryptiondata.LastError = -555;
            }

            // This always reports st_FinishedMail with progress 1 of 1. The outcome is carried
            // only by finishmsg and LastError.
            handleStatusProgressMessage(Statustype.st_FinishedMail, 1, 1, finishmsg);
        }

        #region IDeleteProgressHandler Members

        /// <summary>
        /// It ignores its arguments and returns 0 for every progress report made through this
        /// handler, which is passed to the delete calls above.
        /// </summary>
        public int UpdateDeletionProgress(DeleteStatustype state, string sActualFileName, double fValue)
        {
            return 0;
        }

        #endregion

        #region IAdminTaskCallbackMessageHandler Members

        /// <summary>
        /// Each admin task reported through a callback is stored in the data object, where
        /// HandleAdminTasks processes it at the end of DoWork.
        /// </summary>
        public void HandleTask(AdminTask task)
        {
            m_Encryptiondata.AddAdminTask(task);
        }
        #endregion


    }
}
