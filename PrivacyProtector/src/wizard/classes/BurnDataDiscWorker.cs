/*
 * DoWork resets the shared burn data, locks the chosen drive and hands the native paths of
 * FilesToBurn to the drive's Burn along with a progress callback. That callback reports the
 * percentage and also stops the burn by returning false once the data is aborted or cancellation
 * is pending. Only after a burn that ends without error does it record statistics, delete the
 * container when asked, and delete the original files and run the data's admin tasks. Deletion
 * progress sent back to this worker is ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Adav2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// Burns the encrypted container to the disc in the selected drive. Reports the percentage
	/// written through ProgressChanged; LastError is 0 on success, -1 on abort and -2 on failure.
	/// </summary>
	[DesignerCategory("Code")]
	public class BurnDataDiscWorker : AshBackgroundWorker, IDeleteProgressHandler
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private EncryptionBurnDiscData m_data;
		private StatisticsManager m_Statistics = new StatisticsManager();

		public BurnDataDiscWorker(EncryptionBurnDiscData data)
		{
			m_data = data;
			// ReportProgress and CancelAsync throw InvalidOperationException unless these flags
			// are set.
			WorkerReportsProgress = true;
			WorkerSupportsCancellation = true;
			DoWork += BurnDataDiscWorker_DoWork;
		}

		private void BurnDataDiscWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			m_data.IsAborted = false;
			m_data.LastError = 0;
			m_data.CleanTasksAndDeletedFiles();
			DriveItem drive = m_data.SelectedDestinationDrive;
			try
			{
				// With no speed selected it passes 0, the same speed as the "Auto" entry.
				DriveSpeed speed = drive.SelectedDriveSpeed;
				log.Info("BurnWorker burning " + m_data.FilesToBurn.Count + " files to " + drive.Path);
				// The finally block unlocks the drive whether Burn returns or throws.
				drive.Lock();
				bool bDone = drive.BaseDrive.Burn(m_data.FilesToBurn.Select(uri => Pathes.UriToNativePath(uri)),
					speed == null ? 0 : speed.Speed, percent =>
					{
						ReportProgress(percent);
						return !m_data.IsAborted && !CancellationPending;
					});
				// Burn returns false when the callback stopped it, and that result becomes the
				// user-abort code.
				m_data.LastError = bDone ? 0 : (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_USER_ABORTED;
			}
			catch (Exception ex)
			{
				log.Exception(ex);
				// Any exception during the burn, including one raised before locking, ends as -2.
				m_data.LastError = -2;
			}
			finally
			{
				drive.UnLock();
			}

			// On abort or failure, no statistics are recorded and nothing is deleted.
			if (m_data.LastError == 0)
			{
				m_Statistics.UpdateStatistic(StatisticsManager.StatisticType.st_burn_files, m_data.GetOutputFileListOkCount(), m_data.GetOutputFileListOkSize());
				if (m_data.DeleteAfterBurn)
				{
					foreach (Peru.Uri file in m_data.FilesToBurn)
						PPApp.Instance.HandleDeleteFile(file, false, false, this);
				}
				// The encryption kept the originals for the burn; they go once they are on the disc:
				// the files, then the folders from the deepest one up.
				if (m_data.DeleteOriginalFiles)
				{
					// The file entries come first and then the folders in reverse order. With 3
					// files and 2 folders, indexes 0 to 2 are files, index 3 is the last folder
					// and index 4 is the first.
					List<Peru.Uri> items = m_data.GetOutputFileListOk().Concat(Enumerable.Reverse(m_data.GetOutputFolderListOk())).ToList();
					for (int i = 0; i < items.Count; i++)
						m_data.DeleteOutputItem(items[i], i < m_data.GetOutputFileListOkCount(), this);
					m_Statistics.UpdateStatistic(StatisticsManager.StatisticType.st_delete_files, m_data.GetOutputFileListOkCount(), m_data.GetOutputFileListOkSize());
					int nDeletedFiles;
					m_data.HandleAdminTasks(out nDeletedFiles);
				}
			}
		}

		/// <summary>
		/// Every deletion update is answered with 0.
		/// </summary>
		public int UpdateDeletionProgress(DeleteStatustype state, string sActualFileName, double fValue)
		{
			return 0;
		}
	}
}
