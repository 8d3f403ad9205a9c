/*
 * DoWork collects the selected items into the data's lists, adds the key files to the normal
 * files, and then walks files and folders with one index, passing each to the data's
 * DeleteOutputItem with this worker as the progress handler. Admin tasks produced during deletion
 * reach the data through HandleTask, and HandleAdminTasks processes them after the loop, whatever
 * the loop's result. The final status message is chosen from LastError.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.Interop.classes.tasks;

namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// Runs the secure delete: collects the selected files and folders, deletes the files (wiped when
	/// chosen), then the folders, deepest first. Locked items are left for the next restart when
	/// chosen. LastError is 0 on success, -1 on abort, -555 when the restart tasks failed.
	/// </summary>
	[DesignerCategory("Code")]
	public class DeleteFilesBackgroundWorker : CryptingBackgroundWorker, IDeleteProgressHandler, IAdminTaskCallbackMessageHandler
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private DeleteFileData m_data;

		public DeleteFilesBackgroundWorker(DeleteFileData data) : base(data)
		{
			m_data = data;
			DoWork += DeleteFilesBackgroundWorker_DoWork;
		}

		private void DeleteFilesBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Cancelled before starting: it returns without any status message and leaves
			// LastError as it was.
			if (CancellationPending)
				return;
			handleStatusProgressMessage(Statustype.st_BeginAction, 0, 0, Lang._("PrivacyProtector.wizard.Delete.Initialize", "Collecting files..."));

			m_data.CleanTasksAndDeletedFiles();
			new FileCollectorBackgroundWorker(m_data).CollectFiles();
			// Key files found among the selection are deleted like any other file.
			m_data.TransferKeyFilesToNormalFiles();
			// Reset only after collecting. The loop runs while this stays 0, and only an abort
			// changes it there.
			m_data.LastError = 0;

			List<Peru.Uri> files = m_data.GetOutputFileListOk();
			List<Peru.Uri> folders = m_data.GetOutputFolderListOk();
			int nTotal = files.Count + folders.Count;
			log.Info("DeleteWorker files: " + files.Count + ", folders: " + folders.Count);

			for (int i = 0; i < nTotal && m_data.LastError == 0; i++)
			{
				if (CancellationPending || m_data.IsAborted)
				{
					m_data.LastError = (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_USER_ABORTED;
					break;
				}
				// files first, then the folders from the deepest one up
				bool bFile = i < files.Count;
				// With 2 files and 3 folders, nTotal is 5: i = 2 takes folders[2] and i = 4 takes
				// folders[0], so the folders are visited last to first.
				Peru.Uri uri = bFile ? files[i] : folders[nTotal - 1 - i];
				handleStatusProgressMessage(Statustype.st_BeginAction, i, nTotal, uri.Filename);
				// A failed deletion does not stop the loop; DeleteOutputItem records the item as a
				// problem file instead of setting LastError.
				m_data.DeleteOutputItem(uri, bFile, this);
			}

			// The statistics take the count and size of all collected files.
			if (m_data.LastError == 0)
				m_Statistics.UpdateStatistic(StatisticsManager.StatisticType.st_delete_files, m_data.GetOutputFileListOkCount(), m_data.GetOutputFileListOkSize());

			int nDeletedFiles;
			// Runs after an abort too. A failure here replaces even the abort code with -555, so
			// the error message is shown instead of the abort message.
			if (m_data.HandleAdminTasks(out nDeletedFiles) < 0)
			{
				m_data.LastError = -555;
			}

			string message = Lang._("PrivacyProtector.wizard.Delete.FinishedSuccess", "The files were deleted.");
			// The abort code is checked before the general negative case, because it is also
			// negative.
			if (m_data.LastError == (int)LIB_PRIVACYPROTECTORMESSAGES.LIB_PP_E_USER_ABORTED)
				message = Lang._("PrivacyProtector.wizard.AbortedByUser", "Process aborted by user.");
			else if (m_data.LastError < 0)
				message = Lang._("PrivacyProtector.wizard.Delete.FinishedError", "Deleting finished with an error.");
			handleStatusProgressMessage(Statustype.st_EndAction, 1, 1, message);
		}

		/// <summary>
		/// Returns 0 for every update and ignores the progress.
		/// </summary>
		public int UpdateDeletionProgress(DeleteStatustype state, string sActualFileName, double fValue)
		{
			return 0;
		}

		/// <summary>
		/// Tasks collected here are processed by HandleAdminTasks at the end of DoWork.
		/// </summary>
		public void HandleTask(AdminTask task)
		{
			m_data.AddAdminTask(task);
		}
	}
}
