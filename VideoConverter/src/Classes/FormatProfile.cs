/*
 * Represents one selectable output format for binding and estimates the output file size for it.
 * The constructor stores the texts, profile index and type, and derives a dark icon name;
 * updateIcon switches between the two icon names and raises IconName. Setting Quality recalculates
 * the estimate with CalculateEstimateSize. That method averages values over the app's movie item
 * list, snaps the frame rate with GetOptimalFramerate, asks a BitrateCalculator for a size range
 * and places Quality inside it. The result is assigned through EstimateSize, which raises
 * PropertyChanged so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MovieStudio.Interop;
using MovieStudio.Interop.Profile;
using static VideoConverter.Enumerations.Categories;

namespace VideoConverter.Classes
{
    public class FormatProfile : INotifyPropertyChanged
    {
        private double m_Quality;
        private bool m_IsQualitySet;
        private string m_OriginalText;
        private string m_TranslatedText;
        private string m_IconName;
        private string m_IconNameOriginal;
        private string m_IconNameDark;
        private int m_ProfileIndex;
        private Profile.ProfileTypeEnum m_ProfileType;
        /// <summary>
        /// Stays 0 until CalculateEstimateSize has run. The DVD/Blu-ray category leaves it
        /// unchanged.
        /// </summary>
        private long m_EstimateSize; // [bytes]
        #region Constructors
        public FormatProfile(string originalText, string translatedText, string iconName, int profileIndex, double quality, Profile.ProfileTypeEnum profileType, bool isQualitySet = true)
        {
            m_Quality = quality;
            m_IsQualitySet = isQualitySet;
            m_OriginalText = originalText;
            m_TranslatedText = translatedText;
            m_ProfileIndex = profileIndex;
            m_ProfileType = profileType;
            m_IconName = iconName;
            m_IconNameOriginal = iconName;
            // The icon name must contain a dot. With none, LastIndexOf gives -1 and Insert throws.
            // Example: "play.png" becomes "play_dark.png".
            int point = m_IconName.LastIndexOf('.');
            m_IconNameDark = m_IconName.Insert(point, "_dark");
        }
        #endregion

        #region Properties
        /// <summary>
        /// Quality for the format. Set in % 0..1
        /// </summary>
        public double Quality
        {
            get { return m_Quality; }
            set {
                // The value is stored before the estimate runs because CalculateEstimateSize reads
                // Quality. Only EstimateSize raises a change notification here; Quality itself
                // does not.
                m_Quality = value;
                CalculateEstimateSize(AppInfo.Instance.MsbObject.Format);    
            }
        }
        public string QualityLabel { get { return Ash_Lang2.Interop.Lang._("VideoConverter.ContentPage.Quality", "Quality"); } }
        /// <summary>
        /// Specifies if the quality is set
        /// </summary>
        public bool IsQualitySet
        {
            get { return m_IsQualitySet; }
            set { m_IsQualitySet = value; }
        }
        /// <summary>
        /// The translatedText which was used when this object got created
        /// </summary>
        public string TranslatedText
        {
            get { return m_TranslatedText; }
        }
        /// <summary>
        /// The untranslated text 
        /// </summary>
        public string OriginalText
        {
            get { return m_OriginalText; }
        }
        /// <summary>
        /// The name of the icon which can be used for display
        /// </summary>
        public string IconName
        {
            get { return m_IconName; }
        }
        /// <summary>
        /// The format index
        /// </summary>
        public int ProfileIndex
        {
            get { return m_ProfileIndex; }
        }
        /// <summary>
        /// The type of the profile
        /// </summary>
        public Profile.ProfileTypeEnum ProfileType
        {
            get { return m_ProfileType; }
        }

        public long EstimateSize // [bytes]
        {
            get 
            {
                return m_EstimateSize;
            }
            set
            {
                m_EstimateSize = value;

                // Raised after storing, so handlers that read EstimateSize see the new value.
                OnPropertyChanged("EstimateSize");
            }
        }

        public string EstimateSizeLabel 
        {
            get 
            {
                return Ash_Lang2.Interop.Lang._("VideoConverter.FormatProfile.EstimateSizeLabel", "Estimated target size:");
            }
        }

        public void CalculateEstimateSize(MovieStudio.Interop.Profile.MediaFormat format)
        {
            // In this category the method returns at once, and the previous EstimateSize stays as
            // it was.
            if(AppInfo.Instance.MsbObject.Category == Category.msb_DVD_BluRay)
            {
                return;
            }

            // Majority vote between 16:9 and other items; the result picks the aspect taken from
            // the profile below.
            int numFormat16to9 = 0;
            int numFormat4to3 = 0;
            bool check16to9 = false;

            double avgRatio = 0;
            double avgTimePerFrame = 0;
            int maxAudioChannels = 0;
            int numberOfSourceFiles = 0;

            foreach(var item in AppInfo.Instance.MsbObject.MovieItemList)
            {
                // Null entries are skipped and not counted in numberOfSourceFiles, so they do not
                // change the averages.
                if(item == null)
                {
                    continue;
                }

                if(item.Is169)
                {
                    numFormat16to9++;
                }
                else
                {
                    numFormat4to3++;
                }

                // calculate pixelwidth
                double pixelWidth = (double)(item.PixelAspectNum*item.Height) / (item.PixelAspectDen*item.Width);

                avgRatio += (item.Width*pixelWidth)/item.Height;

                // Summed per item and divided by the item count after the loop.
                // GetOptimalFramerate snaps that mean to one of its raster entries.
                avgTimePerFrame += (double)(item.FrameRateNum) / (item.FrameRateDen);

                if(MovieStudio.Interop.Moviestudio.Instance.GetFeatures().EnableMultiChannelEncoding)
                {
                    // The channel count is capped at 6 and stays 0 when the feature is off.
                    // Example: items with 2 and 8 channels give max 8, then min 6, so 6.
                    maxAudioChannels = Math.Min(6, Math.Max(maxAudioChannels, item.AudioChannelCount));
                }

                ++numberOfSourceFiles;
            }

            // Ties favour 16:9. With no usable items, both counts are 0 and 16:9 is chosen.
            if(numFormat16to9 >= numFormat4to3)
            {
                check16to9 = true;
            }

            avgRatio /= numberOfSourceFiles;
            // With no non-null items this divides 0 by 0 and gives NaN; it does not throw. The NaN
            // deltas then never compare below the start distance in GetOptimalFramerate, so raster
            // entry 0 (1001/24000) is used.
            avgTimePerFrame /= numberOfSourceFiles;

            int nEncoderFramerateNum;
            int nEncoderFramerateDen;
            // A negative fMinDelta turns off the tolerance, so the closest raster always wins.
            GetOptimalFramerate(avgTimePerFrame, -1.0, out nEncoderFramerateNum, out nEncoderFramerateDen);

            long estimateSize = 0;

            // Profile, video and audio are disposed in reverse order as their using blocks end.
            // The video object is released before the calculator runs, and only the derived aspect
            // is kept.
            using (Profile profile = format.GetProfile(this.m_ProfileIndex))
            {
                VideoAspect videoAspect;
                using (MovieStudio.Interop.Profile.Video video = profile.Video)
                {
                    videoAspect = Utils.GetVideoAspect(video, check16to9);
                }

                using (MovieStudio.Interop.Profile.Audio audio = profile.Audio)
                {
                    using (var calculator = new BitrateCalculator(videoAspect, audio, AppInfo.Instance.CompleteDuration, nEncoderFramerateNum, nEncoderFramerateDen, maxAudioChannels))
                    {
                        // Linear interpolation over the calculator's range. Example: MinSize 100,
                        // MaxSize 500, Quality 0.25 gives 100 + 400 * 0.25 = 200 MB.
                        double sizeInMB = calculator.MinSize + (calculator.MaxSize - calculator.MinSize) * Quality;
                        // The cast applies to 0.5 + sizeInMB, so positive sizes round to whole MB
                        // before the conversion to bytes. Example: 200.4 gives 200, so 209,715,200
                        // bytes. Any size under 0.5 MB becomes 0.
                        estimateSize = ((long)(0.5 + sizeInMB) * 1024L * 1024L);

                        if (estimateSize == 0)
                        {
                            // avoid setting the encoD bitrate param to zero. This would disable encoding.
                            estimateSize = 1;
                        }
                    }
                } //using (MovieStudio.Interop.Profile.Audio audio = ...

                // The aspect is not in a using block. It is disposed here, after the calculator
                // that received it.
                videoAspect.Dispose();
            } //using (MovieStudio.Interop.Profile.Profile profile

            // Assigning through the property, not the field, raises the EstimateSize notification.
            this.EstimateSize = estimateSize;
        }

        // fpsNum, fpsDen as out parameter
        public static bool GetOptimalFramerate(double fAverageTimePerFrame, double fMinDelta, out int nFrameRateNum, out int nFrameRateDen)
        {
            // preset values that will be matched against...
            int[] rasterNum = { 1001, 1001, 1, 1 };
            // Paired with rasterNum by index. Each Num/Den quotient is the candidate value
            // compared against fAverageTimePerFrame.
            int[] rasterDen = { 24000, 30000, 25, 24 };
            //...refering to 23.98, 29.97, 25, 24
            int nRasterToUse = 0;

            // Start distance: the first finite delta that passes the tolerance replaces it.
            double fLastDistance = 999999;

            bool bResult = false;

            for (int i = 0; i < rasterNum.Length; i++)
            {
                double fDelta = Math.Abs(fAverageTimePerFrame - ((double)rasterNum[i] / rasterDen[i]));

                // If fMinDelta is 0 or less, every raster is considered. Otherwise only rasters
                // within fMinDelta of the input are considered.
                if (fMinDelta <= 0 || fDelta <= fMinDelta)
                {
                    // determine collection with with the smallest difference related to average time per frame
                    if (fDelta < fLastDistance)
                    {
                        fLastDistance = fDelta;
                        nRasterToUse = i;
                        bResult = true;
                    }
                }
            }

            // If no raster qualified, the outputs are still set, to entry 0. Callers must check
            // the return value to tell a real match from this default. Example: an input of 0.04
            // matches entry 2 exactly and yields 1/25.
            nFrameRateDen = rasterDen[nRasterToUse];
            nFrameRateNum = rasterNum[nRasterToUse];

            return bResult;
        }


        /// <summary>
        /// A selected entry shows the dark icon variant, and an unselected one shows the original
        /// icon name.
        /// </summary>
        public void updateIcon(bool isSelected)
        {
            if (isSelected)
            {
                m_IconName = m_IconNameDark;
            }
            else
            {
                m_IconName = m_IconNameOriginal;
            }
            OnPropertyChanged("IconName");
        }

        #endregion

        #region INotifyPropertyChanged Members      
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Raised only while at least one handler is attached.
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    } // class
} //namespace
