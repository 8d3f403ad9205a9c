/*
 * Decrypts one source file into a destination folder on a background thread. DoWork checks the
 * DecryptionData, creates a decoder from PPApp, initialises it with this worker as all five
 * handlers, and then runs DoTask with the stored password and password type. Afterwards the queued
 * admin tasks run and LastError picks the final message. On success the source size is added to
 * the decrypt statistics. Status reaches the UI through the inherited UpdateStatus event.
 */
using System.ComponentModel;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.Interop.classes.tasks;

namespace PrivacyProtector.wizard.classes
{
	[System.ComponentModel.DesignerCategory("Code")]
	public class DecryptingBackgroundWorker : CryptingBackgroundWorker, IWrongPasswordHandler, IAdminTaskCallbackMessageHandler
	{
		private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private DecryptionData m_Decryptiondata;
		public DecryptingBackgroundWorker(DecryptionData data) : base(data)
		{
			m_Decryptiondata = data;
			DoWork += DecryptingBackgroundWorker_DoWork;
		}

		private void DecryptingBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			m_Decryptiondata.IsAborted = false;
			// An early return here skips the status messages, statistics and admin-task handling
			// below.
			if (CancellationPending)
			{
				return;
			}

			handleStatusProgressMessage(Statustype.st_InitializeEncoder, 0, 0, Lang._("PrivacyProtector.wizard.Decrypting.Initialize", "Initialize decryption..."));
			log.Info("DecryptingWorker starting");

			try
			{
				m_Decryptiondata.CleanTasksAndDeletedFiles();
				// Reset so that an error from an earlier run does not block this one.
				m_Decryptiondata.LastError = 0;	// no error

				if (!m_Decryptiondata.Check())
				{
					// problem with the data; in a perfect world THIS CANNOT HAPPEN
					m_Decryptiondata.LastError = -200;
				}
				if (m_Decryptiondata.LastError >= 0)
				{
					// The using block disposes the decoder even when Init or DoTask throws.
					using (PPDecoderObject decoder = PPApp.Instance.CreateDecoderObject())
					{
						log.Info("DecryptingWorker init");
						// A negative Init result skips DoTask and is kept as LastError.
						m_Decryptiondata.LastError = decoder.Init(this, this, this, this, this);
                        if (m_Decryptiondata.LastError >= 0)
						{
							log.Info("DecryptingWorker doTask");
							string sPassword = m_Decryptiondata.ResultPassword;
							m_Decryptiondata.LastError = decoder.DoTask(m_Decryptiondata.SourceFileUri, sPassword, m_Decryptiondata.PasswordType, m_Decryptiondata.DestinationFolderUri);
							log.Info("DecryptingWorker Task ended - result: " + m_Decryptiondata.LastError);
						}
					}
				}
			}
			catch (System.Exception)
			{
				// Any exception from checking, creating or running the decoder ends as -300.
				m_Decryptiondata.LastError = -300; // Exception (file not found, write errors, etc.)
			}
            {
                // Runs after the catch, so admin tasks are handled whatever the decryption result.
                // Any failure replaces LastError with -555, even after a successful decryption.
                int nDeletedFiles; // ignore the number of deleted files
                int nAdminTaskResult = m_Decryptiondata.HandleAdminTasks(out nDeletedFiles);
                if (nAdminTaskResult < 0)
                {
                    log.Error("DecryptingWorker - could not prepare files to delete for next reboot");
                    m_Decryptiondata.LastError = -555; // force the fatal error
                }
                string message = Lang._("PrivacyProtector.wizard.Decrypting.FinishedSuccess", "Decryption finished successfully.");
                if (m_Decryptiondata.LastError < 0)
                {
                    log.Error("DecryptingWorker error: " + m_Decryptiondata.LastError);
                    message = Lang._("PrivacyProtector.wizard.Decrypting.FinishedError", "Decryption was terminated with an error.");
                    // A user abort gets its own message instead of the generic error text.
                    if (m_Decryptiondata.LastError == (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_USER_ABORTED)
                    {
                        message = Lang._("PrivacyProtector.wizard.AbortedByUser", "Process aborted by user.");
                    }
                }
                else
                {
                    // write statistic
                    long fileSize = Peru.System.GetFileSize(m_Decryptiondata.SourceFileUri);
                    // Counts one file, with the source file's size as reported by GetFileSize.
                    m_Statistics.UpdateStatistic(StatisticsManager.StatisticType.st_decrypt_files,
                                                                         1, fileSize);

                }
                // The finished status goes out on every path that reaches this block, carrying the
                // success, error or abort message.
                handleStatusProgressMessage(Statustype.st_FinishedEncoder, 1, 1, message);
                log.Info("DecryptingWorker ended");
            }
		}

		public void HandleTask(AdminTask task)
		{
			m_Decryptiondata.AddAdminTask(task);
		}
	}

}
