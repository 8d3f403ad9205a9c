/*
 * Represents one encoding job that joins its list of clips into a single output file and exposes
 * its state as bindable properties. Convert reads the global format subtype to choose audio or
 * video encoding, the frame rate and the profile index, then hands off to DoAudioEncoding or
 * DoVideoEncoding. Both build timeline data through ConvertToItemData and subscribe
 * encoder_VideoEncoderCallback to the encoder. That callback updates Progress and ProgressPicture
 * and polls IsProgressAbort, storing the answer in m_runAbort. Convert reads m_runAbort afterwards
 * to turn success into failure and to decide whether HasError is set. On success each clip is
 * marked converted on the UI dispatcher thread.
 */
using Peru;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using VideoConverter.Enumerations;
using VideoConverter.Interfaces;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using Image = System.Windows.Controls.Image;
using Uri = Peru.Uri;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.ThemeXml;
using MovieStudio.Interop.Video;
using MovieStudio.Interop.Profile;

namespace VideoConverter.Classes
{
    /// <summary>
    /// One queue entry: the clips in MovieItems are encoded together into one output file. Every
    /// settable state raises PropertyChanged so the UI can bind to it.
    /// </summary>
    public class ProgressBaseItem : IProgressBaseItem
    {
        public delegate bool ProgressAbortHandler();
        /// <summary>
        /// Polled after each progress update from the encoder; a true result aborts the current
        /// Convert run.
        /// </summary>
        public event ProgressAbortHandler IsProgressAbort;
			
        private readonly FormatProfile m_profile;
				
				/// <summary>
				/// Starts as "Active"; RunFinish moves it to "Finishing".
				/// </summary>
				private string m_itemFinished = "Active";

				/// <summary>
				/// movieItems must hold at least one clip, since Label comes from movieItems[0].
				/// </summary>
				public ProgressBaseItem(List<MovieItem> movieItems, FormatProfile profile, int indexPriority = 10)
				{
					m_profile = profile;
					IsProgressIndeterminate = false;
					MovieItems = movieItems;
					Label = movieItems[0].Label;
					Progress = 0;
					ProgressPicture = null;
					Phase = EncoderPhases.EncoderPhase.Waiting;
					IsActiveProgress = false;
					IndexPriority = indexPriority;
				}

				/// <summary>
				/// Sets the same initial state as the other constructor but takes Label from the
				/// caller, so movieItems is not indexed here; this overload also sets HasError
				/// explicitly.
				/// </summary>
				public ProgressBaseItem(List<MovieItem> movieItems, FormatProfile profile, string label, int indexPriority)
				{
					m_profile = profile;
					IsProgressIndeterminate = false;
					MovieItems = movieItems;
					Label = label;
					Progress = 0;
					ProgressPicture = null;
					Phase = EncoderPhases.EncoderPhase.Waiting;
					IsActiveProgress = false;
					IndexPriority = indexPriority;
          HasError = false;
				}

        /// <summary>
        /// Convert sets this only when a run fails without having been aborted.
        /// </summary>
        public bool HasError { get; set; }

				public FormatProfile Profile
				{
					get { return m_profile; }
				}
		
				public string ProgressString
				{
					get
					{
            // Treats Progress as a fraction and rounds it to a whole percent: 0.456 gives 45.6 +
            // 0.5 = 46.1, truncated to 46, so "46%".
            return ((int)(Progress * 100 + 0.5)) + "%";
					}
				}

				protected double m_progress;
        public virtual double Progress
        {
            get { return m_progress; }
            set
            {
                m_progress = value;
                OnPropertyChanged("Progress");
                // ProgressString is derived from Progress, so its change is raised too, or bound
                // percent text would go stale.
                OnPropertyChanged("ProgressString");
            }
        }

        public string Label
        {
            get;
            set;
        }

        public double ItemDuration
        {
            get
            {
							// With no clip list this returns 0; otherwise it returns the sum of
							// all clip durations, which is the length of the joined output.
							if (MovieItems == null)
								return 0;
            	return MovieItems.Sum(movieItem => movieItem.Duration);
            }
        }

        private BitmapSource m_progressPicture = null;
        public BitmapSource ProgressPicture
        {
            get { return m_progressPicture; }
            set
            {
                m_progressPicture = value; OnPropertyChanged("ProgressPicture");
            }
        }

        private EncoderPhases.EncoderPhase m_phase;
        public EncoderPhases.EncoderPhase Phase
        {
            get { return m_phase; }
            set { m_phase = value; OnPropertyChanged("Phase"); }
        }

        bool m_isActiveProgress;
        public bool IsActiveProgress
        {
            get { return m_isActiveProgress; }
            set { m_isActiveProgress = value; OnPropertyChanged("IsActiveProgress"); }
        }

        bool m_isProgressIndeterminate;
        public bool IsProgressIndeterminate
        {
            get { return m_isProgressIndeterminate; }
            set { m_isProgressIndeterminate = value; OnPropertyChanged("IsProgressIndeterminate"); }
        }

				public string ItemFinished
				{
					get { return m_itemFinished; }
					// Null is stored as an empty string, and the console trace is written on every
					// set, even when nothing changes.
					set { var newValue = value ?? "";
							System.Console.WriteLine("-> ItemFinished = " + value + " (" + newValue + " / " + m_itemFinished + ")");
							
							// Assigning the current value again raises no PropertyChanged.
							if (m_itemFinished == newValue)
								return;
							
							m_itemFinished = newValue; 
							OnPropertyChanged("ItemFinished"); 
						}
				}

        public void RunFinish()
        {
            ItemFinished = "Finishing";
        }
				
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public List<MovieItem> MovieItems { get; set; }
        int m_indexPriority;
        /// <summary>
        /// Each change raises an "IndexPriority" notification, which
        /// ProgressItemObservableCollection turns into its IndexPriorityChanged event.
        /// </summary>
        public int IndexPriority
        {
            get { return m_indexPriority; }
            set { m_indexPriority = value; OnPropertyChanged("IndexPriority"); }
        }

        /// <summary>
        /// This overload discards the output path.
        /// </summary>
        public bool Convert(FormatProfile selectedProfile, Uri targetUri)
        {
            string sDummy;
            return Convert(selectedProfile, targetUri, out sDummy);
        }

        bool m_runAbort = false;
        public bool Convert(FormatProfile selectedProfile, Uri targetUri, out string sOutputUri, int nSelectedAudioQuality = -1)
        {
					// Cleared at the start of every run so that an abort from a previous run does
					// not fail this one.
					m_runAbort = false;
					double duration = ItemDuration;
					int frameRateNum = 0;
					int frameRateDen = 0;
					int profileIndex = 0;
					bool bIsAudio = AppInfo.Instance.MsbObject.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_AudioConvert;
					
					// DVD keeps the first clip's exact frame rate. Audio conversion needs no frame
					// rate and uses profile 0. Other formats ask for an optimal rate near the
					// first clip's rate.
					if (AppInfo.Instance.MsbObject.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_DVD)
					{
						frameRateNum = MovieItems[0].FrameRateNum;
						frameRateDen = MovieItems[0].FrameRateDen;
						profileIndex = selectedProfile.ProfileIndex;
					}
					else if (bIsAudio)
					{
						profileIndex = 0;
					}
					else
					{
						// The first clip's rate as a double, e.g. 30000/1001 ≈ 29.97, goes to
						// GetOptimalFramerate, which writes the numerator and denominator used for
						// encoding.
						FormatProfile.GetOptimalFramerate((double)MovieItems[0].FrameRateNum / MovieItems[0].FrameRateDen, -1, out frameRateNum, out frameRateDen);
						profileIndex = selectedProfile.ProfileIndex;
					}
            // Only the first clip's channel count is used for the whole job.
            int audioChannelCount = MovieItems[0].AudioChannelCount;

            Phase = EncoderPhases.EncoderPhase.Encoding;
            IsActiveProgress = true;

            // The priority drops from its default of 10 to 5 when encoding begins; the owning
            // collection reports this through IndexPriorityChanged.
            IndexPriority = 5;
            bool bSuccess;
            // The native profile is disposed once the chosen encoder returns.
            using (Profile profile = AppInfo.Instance.MsbObject.Format.GetProfile(profileIndex))
            {
                if (bIsAudio)
                    bSuccess = DoAudioEncoding(selectedProfile, targetUri, out sOutputUri, profile, nSelectedAudioQuality, duration);
                else
                    bSuccess = DoVideoEncoding(selectedProfile, targetUri, out sOutputUri, profile, duration,
                                               frameRateNum, frameRateDen, audioChannelCount);
            }

            // An abort requested through the callback overrides the encoder's result, so an
            // aborted run returns false.
            if (m_runAbort)
            {
                if (bSuccess)
                    bSuccess = false;
            }

            if (bSuccess)
            {
                foreach (MovieItem movie in MovieItems)
                {
									// Copies the loop variable so that each dispatched lambda
									// captures this iteration's clip.
									MovieItem movie1 = movie;
									Uri outputUri = new Uri(sOutputUri);
									// Invoke runs synchronously on the WPF UI thread, so the clip
									// updates are done before Convert returns.
									Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
									{
										movie1.IsConverted = true;
										movie1.TargetFileUriAfterConversion = outputUri;
										long lSize = Peru.System.GetFileSize(outputUri);
										// Integer division by 1048576 (1024 * 1024) truncates
										// bytes to whole megabytes: 5,500,000 bytes gives 5, so
										// "5MB".
										lSize /= 1048576;
										movie1.TargetSize = lSize + "MB";
									}));
                }
            }
            else
            {
                // An abort is not treated as an error; only a failure without an abort sets
                // HasError.
                if (!m_runAbort)
                  HasError = true;
            }

            return bSuccess;
        }

        bool DoAudioEncoding(FormatProfile selectedProfile, Uri targetUri, out string sOutputUri, Profile profile, int nQualityIndex, double duration)
        {
            List<ItemData> itemDataList = ConvertToItemData();
            // The output name comes from the first clip's label plus the profile's extension,
            // resolved against targetUri.
            Uri outputUri = Utils.GetOutputUri(MovieItems[0].Label, profile.Extension, targetUri);

            sOutputUri = outputUri.ToString();
            VideoEncoder encoder = new VideoEncoder();
            // Progress and abort handling use the same callback as video encoding.
            encoder.VideoEncoderCallback += new VideoEncoder.VideoEncoderCallbackEvent(encoder_VideoEncoderCallback);
            bool bRes;
            using (Audio audio = profile.Audio)
            {
                bRes = encoder.EncodeAudio(itemDataList, outputUri, audio, nQualityIndex);
            }

            // The item data wrappers are disposed after encoding, whatever bRes is.
            foreach (ItemData item in itemDataList)
            {
                item.Dispose();
            }

            return bRes;
        }

        private List<ItemData> ConvertToItemData()
        {
            List<ItemData> itemDataList = new List<ItemData>();
            // Clips are placed back to back, with each StartTime the sum of the earlier durations:
            // clips of 10 and 5 start at 0 and 10.
            double currentStartTime = 0;
            int i = 0;
            foreach (MovieItem movie in MovieItems)
            {
                VideoItemData itemData = new VideoItemData();
                itemData.Init(movie.SourceUri, movie.Duration);
                // SortIndex keeps the order of MovieItems.
                itemData.SortIndex = i;
                itemData.StartTime = currentStartTime;
                itemData.RotationAngleRadian = movie.Rotation;
                itemData.IsMirrorHorizontal = movie.IsMirrorH;
                itemData.IsMirrorVertical = movie.IsMirrorV;
                // Each clip gets one color correction effect, with values converted from the
                // clip's settings by the Utils helpers.
                VideoColorCorrectionEffect effect = new VideoColorCorrectionEffect();
                effect.Sharpness = Utils.CalculateSharpness(movie.Sharpness);
                effect.Brightness = Utils.CalculateBrightness(movie.Brightness);
                effect.Contrast = Utils.CalculateContrast(movie.Contrast);
                effect.Gamma = Utils.CalculateGamma(movie.Gamma);
                effect.Saturation = Utils.CalculateSaturation(movie.Saturation);
                itemData.AddEffect(effect);
                itemDataList.Add(itemData);

                currentStartTime += movie.Duration;
                i++;
            }

            return itemDataList;
        }

        bool DoVideoEncoding(FormatProfile selectedProfile, Uri targetUri, out string sOutputUri, Profile profile, double duration, int frameRateNum, int frameRateDen, int audioChannelCount)
        {
            VideoAspect aspect;

            using (Video video = profile.Video)
            {
                // The aspect is chosen from the profile's video settings and from whether the
                // first clip's dimensions are mostly 16:9.
                aspect = Utils.GetVideoAspect(video, Utils.IsMostly169(MovieItems[0].Width, MovieItems[0].Height));
            }

            // For DVD, the first quality level's frame size is set to the largest resolution among
            // the clips, rounded down to a multiple of 4: 1918x1082 becomes 1916x1080.
            if (AppInfo.Instance.MsbObject.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_DVD)
            {
                using (VideoQuality quality = aspect.GetVideoQuality(0))
                {
                    int maxWidth;
                    int maxHeight;
                    Utils.GetMaxResolutionForMovieItems(MovieItems, out maxWidth, out maxHeight);
                    quality.Width = maxWidth - (maxWidth % 4);
                    quality.Height = maxHeight - (maxHeight % 4);
                }
            }

            BitrateCalculatorResult result;
            using (Audio audio = profile.Audio)
            {
                using (BitrateCalculator calc = new BitrateCalculator(aspect, audio, duration, frameRateNum, frameRateDen, audioChannelCount))
                {
                    // The target size is interpolated between the calculator's minimum and maximum
                    // by the profile's Quality: MinSize 100, MaxSize 500 and Quality 0.25 give 100
                    // + 400 * 0.25 = 200.
                    double maxForThisProfile = calc.MinSize + (calc.MaxSize - calc.MinSize) * (selectedProfile.Quality);
                    result = calc.GetResultForSize(maxForThisProfile, aspect, audio);
                }
            }
            List<ItemData> itemDataList = ConvertToItemData();
            Uri outputUri = Utils.GetOutputUri(MovieItems[0].Label, profile.Extension, targetUri);
            sOutputUri = outputUri.ToString();

            VideoEncoder encoder = new VideoEncoder();
            encoder.VideoEncoderCallback += new VideoEncoder.VideoEncoderCallbackEvent(encoder_VideoEncoderCallback);
            bool bRes;
            using (Video video = profile.Video)
            {
                using (Audio audio = profile.Audio)
                {
                    bRes = encoder.Encode(itemDataList, outputUri, video, audio, result, frameRateNum, frameRateDen);
                }
            }

            foreach (ItemData item in itemDataList)
            {
                item.Dispose();
            }
            // aspect and result are disposed only after Encode, which takes result as an argument.
            aspect.Dispose();
            result.Dispose();
            return bRes;
        }

        /// <summary>
        /// Negative progress is clamped to 0. Once an abort is seen, updates stop and every later
        /// call of this run returns false, which tells the encoder to stop. IsProgressAbort must
        /// have a handler before encoding starts.
        /// </summary>
        bool encoder_VideoEncoderCallback(VideoEncoder encoder, VideoEncoderProgress progress)
        {
            if (!m_runAbort)
            {
                double d = progress.Progress;
                if (d < 0.0)
                    d = 0.0;
                Progress = d;
                // The native picture is disposed right after it is turned into a BitmapSource.
                using (VideoPicture picture = progress.Picture)
                {
                  ProgressPicture = picture.CreateBitmapSource();
                }

                m_runAbort = IsProgressAbort();
            }
            return !m_runAbort;
        }

        /// <summary>
        /// Switches the item to the burning phase; Progress is not reset and keeps its last
        /// encoding value.
        /// </summary>
        public void StartBurnPhase()
        {
            Phase = EncoderPhases.EncoderPhase.Burning;
            IsActiveProgress = true;
        }
    }
}
