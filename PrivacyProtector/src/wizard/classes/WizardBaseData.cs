/*
 * Holds the state that wizard pages share with the background workers. It keeps the abort flag,
 * whose change notification the workers turn into cancellation, and the LastError code, where a
 * negative value means failure. It also keeps two lists filled during a run. HandleAdminTasks runs
 * and clears the admin tasks, including file deletions delayed to reboot, while
 * HandleDeleteProblemFiles reports files that simply failed to delete. The workers call
 * CleanTasksAndDeletedFiles at the start of a run so that earlier entries are not reused.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.Interop.classes.tasks;
using System.Windows.Forms;

namespace PrivacyProtector.wizard.classes
{
	[System.ComponentModel.DesignerCategory("Code")]
	public class WizardBaseData : BaseBindingItem
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private bool _isAborted;
		private int _lastError;
		private bool _hasCryptionStageFinished;

		public enum WizardMode
		{
			wm_Invalid = 0,
			wm_EncryptFiles = 1,
			wm_EncryptBurnFiles = 2,
			wm_EncryptMailFiles = 3,
			wm_DecryptFiles = 4,
		}

		/// <summary>
		/// Files that could not be deleted and were not queued for reboot; HandleDeleteProblemFiles
		/// shows them to the user.
		/// </summary>
		private List<Uri> m_DeleteFailedFiles = new List<Uri>();

		private List<AdminTask> m_AdminTaskList = new List<AdminTask>();


		public WizardBaseData()
		{
			wizardMode = WizardMode.wm_Invalid;
			_isAborted = false;
			_lastError = 0;
			_hasCryptionStageFinished = false;
			m_DeleteFailedFiles.Clear();
			m_AdminTaskList.Clear();
		}

		public bool HasCryptionStageFinished
		{
			get { return _hasCryptionStageFinished; }
			set { _hasCryptionStageFinished = value; }
		}

		public bool IsAborted
		{
			get { return _isAborted; }
			set
			{
                _isAborted = value;
                // The notification is raised on every set, even when the value does not change.
                notifyPropertyChanged(IsAbortedPropertyName);
            }
		}
		public static readonly string IsBottombarVisiblePropertyName = "IsBottombarVisible";

		public bool IsBottombarVisible
		{
			get { 
				return true; 
			}
		}

		/// <summary>
		/// Plain field with no change notification; the workers write negative codes such as -100,
		/// -200, -300 and -555 here.
		/// </summary>
		public int LastError
		{
			get { return _lastError; }
			set { _lastError = value; }
		}

		public WizardMode wizardMode { get; set; }

		public string PageMainTitle { get; set; }

		public string PageSubTitle { get; set; }

		public ImageSource TitlePageIcon { get; set; }

		public int TotalPageNumbers { get; set; }

		public virtual void CleanOutputFileLists()
		{
			CleanTasksAndDeletedFiles();
		}

		public void CleanTasksAndDeletedFiles()
		{
			m_DeleteFailedFiles.Clear();
			m_AdminTaskList.Clear();
		}

		public void AddAdminTask(AdminTask task)
		{
			m_AdminTaskList.Add(task);
		}

		/// <summary>
		/// bDelayToReboot chooses the list: true queues a FileDeletionTask for HandleAdminTasks,
		/// false records the file for HandleDeleteProblemFiles.
		/// </summary>
		public void AddDeleteProblemFileUri(Uri fileuri, bool bDelayToReboot)
		{
			if (bDelayToReboot)
			{
				FileDeletionTask task = new FileDeletionTask(fileuri);
				AddAdminTask(task);
			}
			else
			{
				AddFailedFile(fileuri);
			}
		}

		public void AddFailedFile(Uri fileuri)
		{
			m_DeleteFailedFiles.Add(fileuri);
		}

		public static readonly string IsAbortedPropertyName = "IsAborted";

		/// <summary>
		/// Counts deletion tasks before running them because the list is cleared on both paths, and
		/// RunAdminTasks is called even when the list is empty. A negative tool result lists the
		/// failed deletions and returns -555 for results from -200 to -299, or -1 otherwise. For
		/// example, -250 gives -555 and -300 gives -1, and nFileDeletionCount stays 0 in both
		/// cases. On success with three deletion tasks the user sees "3 files will be deleted..."
		/// and nFileDeletionCount becomes 3.
		/// </summary>
		public int HandleAdminTasks(out int nFileDeletionCount)
		{
			// count file deletion tasks
			int nFileDeletionTasks = m_AdminTaskList.OfType<FileDeletionTask>().Count();
			nFileDeletionCount = 0;
			// handle admin tasks if there are any
			int nResult = PPAdminTools.RunAdminTasks(m_AdminTaskList);
			log.Info("HandleAdminTasks - result: " + nResult);
			if (nResult < 0)
			{
				// show error message if not
				string sMessageAsk = Lang._("PrivacyProtector.DelayedForDeleteFilesFailed.text", "The following files and folders were not deleted:");
				string sTitleAsk = Lang._("PrivacyProtector.DeleteFilesFailed.caption", "Items ignored");
				// show only the first 5 entries - somehow we have to reduce the text length
				sMessageAsk += "\n\n";
				int nFileCount = 0;
				// Only FileDeletionTask entries are named, at most five. With seven, five names
				// are followed by "...", while exactly five shows no ellipsis.
				foreach (AdminTask task in m_AdminTaskList)
				{
					if (task is FileDeletionTask)
					{
						if (nFileCount >= 5)
						{
							sMessageAsk += "...\n";
							break;
						}
						++nFileCount;						
						sMessageAsk += ((FileDeletionTask)task).FileUri.Filename + "\n";
					}
				}
				showThreadedMessage(sMessageAsk, sTitleAsk);
				m_AdminTaskList.Clear();
				if (nResult <= -200 && nResult > -300)
					return -555;
				else
					return -1;
			}
			else
			{
				if (nFileDeletionTasks > 0)
				{
					string sMessage = Lang._("PrivacyProtector.DelayedForDeleteFilesSuccess.text", "%COUNT% files will be deleted the next time the computer restarts.");
					string sCaption = Lang._("PrivacyProtector.DelayedForDeleteFilesSuccess.caption", "Files marked for deletion");
					sMessage = sMessage.Replace("%COUNT%", nFileDeletionTasks.ToString());
					showThreadedMessage(sMessage, sCaption);
				}
				m_AdminTaskList.Clear();
				nFileDeletionCount = nFileDeletionTasks;
				return 0;
			}
		}

		/// <summary>
		/// Outside HandleAdminTasks, so the workers that call it load the window's types only when
		/// a message is shown.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void showThreadedMessage(string sText, string sCaption)
		{
			MainWindow.Instance.ShowThreadedMessage(sText, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);	// System.Windows.Forms because of MessageBoxButtons class 
		}

		/// <summary>
		/// Shows at most five blocked files in the same way but leaves the list intact. The message
		/// goes through MainWindow.ShowMessage, not the threaded variant.
		/// </summary>
		public void HandleDeleteProblemFiles() 
		{
			log.Info("HandleDeleteProblemFiles: " + m_DeleteFailedFiles.Count);
			if (m_DeleteFailedFiles.Count > 0)
			{
				string sMessageAsk = Lang._("PrivacyProtector.DeleteFilesFailed.text", "The following files and folders were blocked by another process. These files were not deleted:");
				string sTitleAsk = Lang._("PrivacyProtector.DeleteFilesFailed.caption", "Items ignored");
				// show only the first 5 entries - somehow we have to reduce the text length
				sMessageAsk += "\n\n";
				int nFileCount = 0;
				for (int i = 0; i < m_DeleteFailedFiles.Count; i++)
				{
					if (nFileCount >= 5)
					{
						sMessageAsk += "...\n";
						break;
					}
					++nFileCount;					
					sMessageAsk += m_DeleteFailedFiles[i].Filename + "\n";
				}
				MainWindow.Instance.ShowMessage(sMessageAsk, sTitleAsk, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, 0);
			}
		}

	}
}
