using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Portal;
using Portal.Types;
using VideoConverter.Interfaces;
using VideoConverter.Enumerations;
using MovieStudio.Interop;
using Ash_Inet;
namespace VideoConverter.Classes
{
	/// <summary>
	/// Project that converts each queued movie and then uploads the result to the portal named in
	/// the constructor; each movie gets its own UploadItem in the shared progress list.
	/// </summary>
	class ProgressUploadProject : IProgressProject
	{
		private class UploadItem : ProgressBaseItem
		{
			private double			m_fUploadProgress;

			public UploadItem(MovieItem item)
				:base(new List<MovieItem>(){item}, null, 10)
			{
				m_fUploadProgress = 0;
			}
			/// <summary>
			/// Expects a fraction from 0 to 1; raises Progress rather than a separate property so
			/// bindings on Progress see the combined value.
			/// </summary>
			public void SetUploadProgress(double fProgress)
			{
				m_fUploadProgress = fProgress;
				OnPropertyChanged("Progress");
			}

			/// <summary>
			/// Overrides the base Progress so conversion and upload each count for half: conversion
			/// done (1.0) with 40% uploaded reports 0.5 + 0.2 = 0.7.
			/// </summary>
			public override double Progress
			{
				get
				{
					return m_progress * 0.5 + m_fUploadProgress * 0.5;
				}	
				set
				{
					m_progress = value;
					OnPropertyChanged("Progress");
				}
			}
		}

		ObservableCollection<IProgressBaseItem>		m_progressList;
		private FormatProfile 						m_profile;
		Peru.Uri									m_targetUri;

		public delegate
			bool								ProgressAbortHandler();
		public event ProgressAbortHandler		IsProgressAbort;
		private bool							m_runAbort;
		string									m_portal;
		Portal.Video							m_uploadedVideo;


		public ProgressUploadProject(string portal, ObservableCollection<MovieItem> movieItems, ObservableCollection<IProgressBaseItem> progressList
			, FormatProfile profile, Peru.Uri targetUri)			
		{
			m_progressList = progressList;
			m_profile = profile; 
			m_targetUri = targetUri;

			m_portal = portal;

			UploadItem		item;
			foreach (MovieItem movieItem in movieItems)
			{
				item = new UploadItem(movieItem);
				item.IsProgressAbort += new ProgressBaseItem.ProgressAbortHandler(item_IsProgressAbort);
				m_progressList.Add(item);
			}

		}

		/// <summary>
		/// Forwards the per-item abort query to this project's subscriber and keeps the last
		/// answer, so with no subscriber the previously seen answer is returned.
		/// </summary>
		bool item_IsProgressAbort()
		{
			if (IsProgressAbort != null)
				m_runAbort = IsProgressAbort();
			return m_runAbort;
		}

		/// <summary>
		/// Returns success only if every item was converted and uploaded: each item keeps its own
		/// result, and a failed item clears the run's result, which no item sets again.
		/// </summary>
		public bool Run(DoWorkEventArgs e)		//returns success
		{
			bool bResult = true;

			// encoding engine supports parallel execution
			if (Moviestudio.Instance.IsBoxedEncoder)
			{
				var options = new ParallelOptions { MaxDegreeOfParallelism = 4 };
				Parallel.ForEach(m_progressList, options, (progress)=>
					{
						if (IsProgressAbort != null && IsProgressAbort())
						{
							e.Cancel = true;
							return;
						}

						// create temp folder if target is not set
						bool									bDeleteTempFolder = false;
						// Each worker keeps its own target folder and converted file.
						Peru.Uri								targetUri = m_targetUri;
						if (targetUri == null)
						{
							bDeleteTempFolder = true;
							targetUri = Peru.System.CreateTempFolder("ash", "msb");
						}
						string									sOutputUri;
						// The converted file's path is the file the upload below sends.
						bool									bItemResult = progress.Convert(m_profile, targetUri, out sOutputUri);
						Peru.Uri								movieUri = new Peru.Uri(sOutputUri);

						if (bItemResult)
						{
							DoUpload(ref bItemResult, progress, movieUri);
						}
						if (!bItemResult)
							bResult = false;

						// delete temp folder if target is not set
						if (bDeleteTempFolder)
						{
							Peru.System.DeleteNonEmptyFolder(movieUri.FolderURI);
						}
						// RunFinish touches bound UI state, so it runs on the dispatcher thread;
						// Invoke blocks this worker until it completes.
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal
							, new Action(progress.RunFinish));
					});
			}
			else // encoding engine doesn't support parallel execution
			{
				foreach (IProgressBaseItem progress in m_progressList)
				{
					if (IsProgressAbort != null && IsProgressAbort())
					{
						e.Cancel = true;
						break;
					}
					// Each movie is converted and then uploaded, as in the parallel branch.
					string									sOutputUri;
					bool									bItemResult = progress.Convert(m_profile, m_targetUri, out sOutputUri);
					Peru.Uri								movieUri = new Peru.Uri(sOutputUri);
					if (bItemResult)
					{
						DoUpload(ref bItemResult, progress, movieUri);
					}
					if (!bItemResult)
						bResult = false;
				
					Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal
						, new Action(() =>
							{
								progress.RunFinish();
							}));
				}			
			}


			// ash_inet crash report
			foreach (IProgressBaseItem progress in m_progressList)
			{
				if (progress.HasError == true)
				{
					// The interop window handle belongs to the UI thread.
					Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal
						, new Action(() => Ash_Inet2.ainet_CrashReportSend(AppInfo.Instance.MainWindow.IxveNoInteropWindow.EnsureHandle())));
					break;
				}
			}


			return bResult;
		}

		/// <summary>
		/// Uploads a converted movie to the chosen portal. Portal names other than these two convert
		/// without uploading, and bResult keeps the conversion result.
		/// </summary>
		private void DoUpload(ref bool bResult, IProgressBaseItem progress, Peru.Uri movieUri)
		{
			progress.Phase = EncoderPhases.EncoderPhase.Uploading;
			if (m_portal.Equals("youtube"))
			{
				DoYoutubeUpload(ref bResult, progress, movieUri);
			}
			else if (m_portal.Equals("dailymotion"))
			{
				DoDailymotionUpload(ref bResult, progress, movieUri);
			}
		}

		private void DoYoutubeUpload(ref bool bResult, IProgressBaseItem progress, Peru.Uri movieUri)
		{
			Portal.Youtube.Youtube portal = PortalManager.CreatePortalByName(m_portal) as Portal.Youtube.Youtube;
			if (portal == null )
				throw new Exception("unknown portal string: " + m_portal);

			portal.SetParam(Param.PARAM_OAUTH_SCOPE, GlobalDefines.YOUTUBE_OAUTH_SCOPE);
			portal.SetParam(Param.PARAM_OAUTH_KEY, GlobalDefines.YOUTUBE_CLIENT_ID);
			portal.SetParam(Param.PARAM_OAUTH_SECRET, GlobalDefines.YOUTUBE_CLIENT_SECRET);
			portal.SetParam(Param.PARAM_OAUTH_REDIRECT_URI, GlobalDefines.YOUTUBE_CALLBACK_URI);

            // Fraction of bytes sent feeds the item's upload half; setting Result to false asks
            // the portal to stop when an abort is requested.
            portal.Callback += new EventHandler<PortalCallbackEventArgs>((sender, e2) =>
            {
                ((UploadItem)progress).SetUploadProgress(e2.Data.CurrentBytes / (double)e2.Data.TotalBytes);
                if (IsProgressAbort != null)
                    e2.Result = !IsProgressAbort();
             });

			bool			bLoginSuccessful = false;
			// Login runs on the UI thread because it may show a window; the worker waits for it.
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal
				, new Action(() =>
					{
						bLoginSuccessful = portal.Login(new IntPtr(0));
					}));
			// A failed or cancelled login uploads nothing, so the item fails.
			bResult = bLoginSuccessful;
			if (bLoginSuccessful)
			{
				List<string>		tags = new List<string>(){Codeman.ApplicationName};
				Portal.Video		uploadedVideo = portal.uploadVideo(movieUri, progress.Label, "", tags);
				m_uploadedVideo = uploadedVideo;
				bResult = uploadedVideo != null;
			}	
		}

		private void DoDailymotionUpload(ref bool bResult, IProgressBaseItem progress, Peru.Uri movieUri)
		{
			Portal.Dailymotion.Dailymotion portal = PortalManager.CreatePortalByName(m_portal) as Portal.Dailymotion.Dailymotion;
			if (portal == null)
				throw new Exception("unknown portal string: " + m_portal);

			portal.SetParam(Param.PARAM_OAUTH_SCOPE, GlobalDefines.DAILYMOTION_OAUTH_SCOPE);
			portal.SetParam(Param.PARAM_OAUTH_KEY, GlobalDefines.DAILYMOTION_CLIENT_ID);
			portal.SetParam(Param.PARAM_OAUTH_SECRET, GlobalDefines.DAILYMOTION_CLIENT_SECRET);
			portal.SetParam(Param.PARAM_OAUTH_REDIRECT_URI, GlobalDefines.DAILYMOTION_CALLBACK_URI);

            portal.Callback += new EventHandler<Portal.Types.PortalCallbackEventArgs>((sender, e2) =>
            {
                ((UploadItem)progress).SetUploadProgress(e2.Data.CurrentBytes / (double)e2.Data.TotalBytes);
                if (IsProgressAbort != null)
                    e2.Result = !IsProgressAbort();
            });

			bool bLoginSuccessful = false;
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal
				, new Action(() =>
					{
						bLoginSuccessful = portal.Login(new IntPtr(0));
					}));
			bResult = bLoginSuccessful;
			if (bLoginSuccessful)
			{
				bResult = portal.uploadVideo(movieUri, progress.Label, "");
			}
		}

		/// <summary>
		/// Duration-weighted average: items of 60 s at 1.0 and 40 s at 0.5 give 80 over a
		/// CompleteDuration of 100, i.e. 0.8.
		/// </summary>
		public double CompleteProgress		//summarized percentage of all contained encoder items
		{
			get
			{
				double nCalcProgress = 0;
				foreach (IProgressBaseItem progress in m_progressList)
				{
					nCalcProgress += progress.ItemDuration*progress.Progress;
				}

				return nCalcProgress / AppInfo.Instance.CompleteDuration;
			}
		}
	}
}
