/*
 * Turns movie items into progress items and converts them. With merging, all movies become one
 * item; otherwise each movie gets its own. When no profile is given, one is chosen by resolution
 * from the format. Run converts items up to four at a time when the encoder allows it, otherwise
 * one after another. It checks for abort before each item and calls RunFinish on the dispatcher.
 * After all items, it sends one crash report if any item has an error. CompleteProgress weights
 * each item's progress by its duration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MovieStudio.Interop;
using MovieStudio.Interop.Profile;
using VideoConverter.Enumerations;
using VideoConverter.Interfaces;


namespace VideoConverter.Classes
{
	public class ProgressVideoEncoderProject : IProgressProject
	{
		ObservableCollection<IProgressBaseItem> m_progressList;
		private readonly Peru.Uri 				m_targetUri;
		public delegate
			bool								ProgressAbortHandler();
		public event ProgressAbortHandler		IsProgressAbort;
		/// <summary>
		/// Last answer from IsProgressAbort; with no handler attached it keeps its previous value,
		/// false at first.
		/// </summary>
		private bool							m_runAbort;
		private readonly int					m_nSelectedAudioQuality;

		public ProgressVideoEncoderProject(ObservableCollection<MovieItem> movieItems, ObservableCollection<IProgressBaseItem> progressList
			, MovieStudio.Interop.Profile.MediaFormat format, FormatProfile profile, Peru.Uri targetUri
			, int nSelectedAudioQuality
			, bool bMergeMovies)
		{
			m_progressList = progressList;
			m_targetUri = targetUri;
			m_nSelectedAudioQuality = nSelectedAudioQuality;

			if (bMergeMovies)
			{
				FormatProfile		activeProfile = profile;
                if (activeProfile == null)
				{
					int nBestResolutionIndex;
					if (format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_AudioConvert)	//no video
					{
						// Audio formats have no video resolution to match and always use their first
						// profile.
						nBestResolutionIndex = 0;
					}
					else
					{
						int nStandardizedWidth, nStandardizedHeight;
						// The merged item's profile is matched to the largest resolution among all
						// its movies.
						Utils.GetMaxResolutionForMovieItems(movieItems, out nStandardizedWidth, out nStandardizedHeight);
						nBestResolutionIndex = Utils.GetBestProfileIndexForResolution(format, nStandardizedWidth, nStandardizedHeight);
					}

					using (Profile bestProfile = format.GetProfile(nBestResolutionIndex))
					{
						activeProfile = new FormatProfile(bestProfile.Text, bestProfile.TranslatedText
							, bestProfile.IconName
							, nBestResolutionIndex, 1, bestProfile.ProfileType, true);	//nBestFormatIndexForMaxResoution
					}
				}

				ProgressBaseItem item = new ProgressBaseItem(new List<MovieItem>(movieItems), activeProfile, 10);
				item.IsProgressAbort += new ProgressBaseItem.ProgressAbortHandler(item_IsProgressAbort);
				m_progressList.Add(item);
			}
			else
			{
				foreach (MovieItem movieItem in movieItems)
				{
					FormatProfile		activeProfile = profile;
					if (activeProfile == null)
					{
						int nBestResolutionIndex;
						if (format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_AudioConvert)	//no video
						{
							nBestResolutionIndex = 0;
						}
						else
						{
							// Each movie gets a profile for its own square-pixel size.
							nBestResolutionIndex = Utils.GetBestProfileIndexForResolution(format, movieItem.SquarePixelWidth, movieItem.SquarePixelHeight);
						}

						using (Profile bestProfile = format.GetProfile(nBestResolutionIndex))
						{
							activeProfile = new FormatProfile(bestProfile.Text, bestProfile.TranslatedText, 
								bestProfile.IconName
								, nBestResolutionIndex, 1, bestProfile.ProfileType, true);	//nBestFormatIndexForMaxResoution
						}
					}

					ProgressBaseItem item = new ProgressBaseItem(new List<MovieItem>() { movieItem }, activeProfile, 10);
					item.IsProgressAbort += new ProgressBaseItem.ProgressAbortHandler(item_IsProgressAbort);
					m_progressList.Add(item);
				}
			}
		}

		/// <summary>
		/// Items poll this during conversion, passing the project's abort answer through to them.
		/// </summary>
		bool item_IsProgressAbort()
		{
			if (IsProgressAbort != null)
				m_runAbort = IsProgressAbort();
			return m_runAbort;
		}

		public bool Run(DoWorkEventArgs e)		//returns success
		{
			// Success only if every item converts: a failed item clears it and no item sets it
			// again, so the parallel workers can't overwrite a failure.
			bool bResult = true;

			// encoding engine supports parallel execution
			if (Moviestudio.Instance.IsBoxedEncoder)
			{
				var options = new ParallelOptions { MaxDegreeOfParallelism = 4 };
				// A snapshot is iterated because the workers reorder m_progressList below;
				// enumerating the collection while it changes would throw.
				var list = m_progressList.ToList();
				Parallel.ForEach(list, options, (progress) =>
				{
					// Moves the item that is starting to the top of the list, on the dispatcher
					// thread, so the collection is only changed there; e.g. the item at index 3
					// goes to 0 and indexes 0 to 2 shift down by one.
					Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal
						, new Action(() =>
						{
							int oldIndex = -1;
							for (int i = 0; i < m_progressList.Count; i++)
							{
								if (progress == m_progressList[i])
								{
									oldIndex = i;
									break;
								}
							}
							if (oldIndex >= 0)
							{
								m_progressList.Move(oldIndex, 0);
							}
						}));

					// Checked after the move, so a cancelled item still moves to the top. The
					// return skips only this item; every other worker checks for itself.
					if (IsProgressAbort != null && IsProgressAbort())
					{
						e.Cancel = true;
						return;
					}
					string sOutputUri;
					// Each item converts with the profile fixed for it in the constructor, plus
					// the shared target and audio quality.
					if (!progress.Convert(progress.Profile, m_targetUri, out sOutputUri, this.m_nSelectedAudioQuality))
						bResult = false;
					Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal
						, new Action(progress.RunFinish));
				});
			}
			else // encoding engine doesn't support parallel execution
			{
				// Nothing reorders the list here, so it is iterated directly, and the break leaves
				// the remaining items unconverted.
				foreach (IProgressBaseItem progress in m_progressList)
				{
					if (IsProgressAbort != null && IsProgressAbort())
					{
						e.Cancel = true;
						break;
					}
					string sOutputUri;
					if (!progress.Convert(progress.Profile, m_targetUri, out sOutputUri, this.m_nSelectedAudioQuality))
						bResult = false;
					Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal
						, new Action(progress.RunFinish));
				}

			}

			// ash_inet crash report
			foreach (IProgressBaseItem progress in m_progressList)
			{
				// At most one report is sent, however many items have an error.
				if (progress.HasError == true)
				{
					Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal
						, new Action(() =>
						{
							((App)Application.Current).AddIxveNoCrashReports(false);
							Ash_Inet.Ash_Inet2.ainet_CrashReportSend(AppInfo.Instance.MainWindow.IxveNoInteropWindow.EnsureHandle());
						}));
					break;
				}
			}

			return bResult;
		}


		/// <summary>
		/// Sums duration times progress and divides by the app-wide duration: durations 60 and 40
		/// at progress 1.0 and 0.5 give 80, and 80 / 100 is 0.8. A CompleteDuration of zero gives
		/// NaN or infinity, not an exception.
		/// </summary>
		public double CompleteProgress		//summarized percentage of all contained encoder items
		{
			get
			{
				double nCalcProgress = m_progressList
					.Sum(progress => progress.ItemDuration * progress.Progress);
				return nCalcProgress / AppInfo.Instance.CompleteDuration;
			}
		}
	}
}
