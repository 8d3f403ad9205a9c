using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using Uri = Peru.Uri;

namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// Walks the selected files and folders (recursively) and sorts what it finds into the data's
	/// lists: files to process, folders to process, security key files, encrypted files and system
	/// items, which are left alone.
	/// </summary>
	[DesignerCategory("Code")]
	public class FileCollectorBackgroundWorker : AshBackgroundWorker
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Reports the running count and size; returning false stops the collection.
		/// </summary>
		public delegate bool UpdateStatusEventHandler(object sender, int nFileCount, long nFileSize);
		public delegate DialogResult ShowMessageBoxEventHandler(object sender, string sCaption, string sText, MessageBoxButtons buttons, MessageBoxIcon icon);
		public delegate void WorkerFinishedEventHandler(object sender);

		public event UpdateStatusEventHandler UpdateStatusHandler;
		public event ShowMessageBoxEventHandler ShowMessageBoxHandler;
		/// <summary>
		/// Raised on the thread that started the worker, once the lists are complete.
		/// </summary>
		public event WorkerFinishedEventHandler WorkerFinishedHandler;

		private DeleteFileData m_data;
		private bool m_bStopped;

		public FileCollectorBackgroundWorker(DeleteFileData data)
		{
			m_data = data;
			DoWork += (sender, e) => CollectFiles();
			RunWorkerCompleted += (sender, e) =>
			{
				if (WorkerFinishedHandler != null)
					WorkerFinishedHandler(this);
			};
		}

		/// <summary>
		/// Fills the lists; false when the status handler stopped it. Sets IsAborted then.
		/// </summary>
		public bool CollectFiles()
		{
			m_data.IsAborted = false;
			m_data.CleanOutputFileLists();
			m_bStopped = false;

			if (m_data.SelectedItems.Count > 0)
				m_data.BaseUri = Pathes.GetParentFolderUri(m_data.SelectedItems[0]);

			foreach (Uri item in m_data.SelectedItems)
			{
				if (m_bStopped)
					break;
				if (Peru.System.FolderExists(item))
					collectFolder(item);
				else if (Peru.System.FileExists(item))
					collectFile(item);
			}
			updateStatus(true);
			log.Info("FileCollector: files " + m_data.GetOutputFileListOkCount() + ", folders " + m_data.GetOutputFolderListOkCount());
			if (m_bStopped)
				m_data.IsAborted = true;
			return !m_bStopped;
		}

		private void collectFolder(Uri folder)
		{
			if (PPApp.Instance.IsOsItem(folder))
			{
				m_data.AddOutputOsFolder(folder);
				return;
			}
			m_data.AddOutputFolderOk(folder);

			string sFolder = Pathes.UriToNativePath(folder);
			try
			{
				foreach (string sFile in Directory.GetFiles(sFolder))
				{
					if (m_bStopped)
						return;
					collectFile(Pathes.NativePathToUri(sFile));
				}
				foreach (string sSub in Directory.GetDirectories(sFolder))
				{
					if (m_bStopped)
						return;
					collectFolder(Pathes.NativePathToUri(sSub));
				}
			}
			catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
			{
				log.Exception(ex);
				showFolderError(sFolder);
			}
		}

		private void collectFile(Uri file)
		{
			if (PPApp.Instance.IsOsItem(file))
				m_data.AddOutputOsFile(file);
			else if (string.Equals(file.Filename, Globals.PasswordFilename, StringComparison.OrdinalIgnoreCase))
				m_data.AddOutputKeyFile(file);
			else if (!m_data.AllowCollectEncryptedFiles && PPApp.Instance.IsEncryptedFile(file))
				m_data.AddOutputEncryptedFile(file);
			else
			{
				m_data.AddOutputFileOk(file, Peru.System.GetFileSize(file));
				updateStatus(false);
			}
		}

		private void updateStatus(bool bFinal)
		{
			// every 50th file, and once at the end
			if (UpdateStatusHandler == null || (!bFinal && m_data.GetOutputFileListOkCount() % 50 != 0))
				return;
			if (!UpdateStatusHandler(this, m_data.GetOutputFileListOkCount(), m_data.GetOutputFileListOkSize()))
				m_bStopped = true;
		}

		// Kept apart: the message box types load only when a folder can't be read.
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void showFolderError(string sFolder)
		{
			if (ShowMessageBoxHandler != null)
				ShowMessageBoxHandler(this,
					Lang._("PrivacyProtector.FileCollector.FolderNotReadable.Caption", "Folder skipped"),
					Lang._("PrivacyProtector.FileCollector.FolderNotReadable.Text", "The folder could not be read and is skipped:") + "\n" + sFolder,
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
	}
}
