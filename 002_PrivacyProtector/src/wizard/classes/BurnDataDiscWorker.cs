using System;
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
			WorkerReportsProgress = true;
			WorkerSupportsCancellation = true;
			DoWork += BurnDataDiscWorker_DoWork;
		}

		private void BurnDataDiscWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			m_data.IsAborted = false;
			m_data.LastError = 0;
			DriveItem drive = m_data.SelectedDestinationDrive;
			try
			{
				DriveSpeed speed = drive.SelectedDriveSpeed;
				log.Info("BurnWorker burning " + m_data.FilesToBurn.Count + " files to " + drive.Path);
				drive.Lock();
				bool bDone = drive.BaseDrive.Burn(m_data.FilesToBurn.Select(uri => Pathes.UriToNativePath(uri)),
					speed == null ? 0 : speed.Speed, percent =>
					{
						ReportProgress(percent);
						return !m_data.IsAborted && !CancellationPending;
					});
				m_data.LastError = bDone ? 0 : -1;
			}
			catch (Exception ex)
			{
				log.Exception(ex);
				m_data.LastError = -2;
			}
			finally
			{
				drive.UnLock();
			}

			if (m_data.LastError == 0)
			{
				m_Statistics.UpdateStatistic(StatisticsManager.StatisticType.st_burn_files, m_data.GetOutputFileListOkCount(), m_data.GetOutputFileListOkSize());
				if (m_data.DeleteAfterBurn)
				{
					foreach (Peru.Uri file in m_data.FilesToBurn)
						PPApp.Instance.HandleDeleteFile(file, false, false, this);
				}
			}
		}

		public int UpdateDeletionProgress(DeleteStatustype state, string sActualFileName, double fValue)
		{
			return 0;
		}
	}
}
