/*
 * Shows a summary of the currently chosen output format: its display name, icon, and video and
 * audio codec names. The panel creates one OverviewPanelDataContext, makes it its DataContext, and
 * UpdateFromAppInfo writes fresh values into it; each property setter raises PropertyChanged,
 * which is how bound elements refresh. UpdateFromAppInfo reads the format from
 * AppInfo.Instance.MsbObject, picks the raw Profile to inspect (the selected profile for DVD and
 * Blu-ray, index 0 for every other format) and turns its codec types into short names through the
 * two switch helpers. Call it again whenever the selected format or profile changes, since nothing
 * here watches them.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using MovieStudio.Interop.Profile;
using VideoConverter.Classes;

namespace VideoConverter
{
    /// <summary>
    /// Format Overview Group 
    /// </summary>
	public partial class FormatOverviewPanel : UserControl
	{
	    /// <summary>
	    /// Plain notifying view model for the panel; each setter stores the value and raises
	    /// PropertyChanged even when the new value equals the old one.
	    /// </summary>
	    public class OverviewPanelDataContext : INotifyPropertyChanged
	    {
	        private string m_formatName;
	        private string m_videoCodecName;
	        private string m_audioCodecName;
	        private string m_iconName;
	        /// <summary>
	        /// Starts at 1.0; UpdateFromAppInfo never changes it, so it stays there unless other
	        /// code assigns QualitySlider.
	        /// </summary>
	        private double m_fQualitySlider;

	        #region Construction

	        public OverviewPanelDataContext()
	        {
	            m_fQualitySlider = 1.0;
	        }
	        #endregion

	        #region Public properties/methods 

	        public string FormatName
	        {
	            get { return m_formatName;  }
	            set { m_formatName = value; OnPropertyChanged("FormatName"); }
	        }

            public string VideoCodecName
            {
                get { return m_videoCodecName; }
                set { m_videoCodecName = value; OnPropertyChanged("VideoCodecName"); }
            }

            public string AudioCodecName
            {
                get { return m_audioCodecName; }
                set { m_audioCodecName = value; OnPropertyChanged("AudioCodecName"); }
            }

            public string IconName
            {
                get { return m_iconName; }
                set { m_iconName = value; OnPropertyChanged("IconName"); }
            }

            /// <summary>
            /// Quality
            /// </summary>
            public double QualitySlider
            {
                get { return m_fQualitySlider;}
                set { m_fQualitySlider = value; OnPropertyChanged("QualitySlider"); }
            }
            #endregion 

            #region Private methods 
            
            /// <summary>
            /// Notifies property changes
            /// </summary>
            /// <param name="propertyName"></param>
	        protected virtual void OnPropertyChanged(string propertyName)
	        {
                // Copying the event to a local first means a handler removed between the null
                // check and the call cannot turn the invocation into a null dereference.
                var handler = PropertyChanged;
	            if (handler != null)
	            {
                    handler(this, new PropertyChangedEventArgs(propertyName));
	            }
	        }
	        #endregion

            /// <summary>
            /// Notifies about a property change.
            /// </summary>
	        public event PropertyChangedEventHandler PropertyChanged;
	    }

        private readonly OverviewPanelDataContext m_data;

        /// <summary>
        /// Gets the data context
        /// </summary>
	    public OverviewPanelDataContext Data
        {
            get { return m_data;}
        }


        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
	    public FormatOverviewPanel()
		{
			// Initialize
			InitializeComponent();

            // Set data context
            m_data = new OverviewPanelDataContext();
            // Bindings in this panel's markup resolve against m_data, and Data exposes that same
            // instance, so changing its properties through Data updates the display.
            this.DataContext = m_data;
		}

        #endregion

        #region Public methods
        /// <summary>
        /// Updates UI from current information behind AppInfo.Instance.MsbObject.Format.
        /// </summary>
	    public void UpdateFromAppInfo()
        {
            MovieStudio.Interop.Profile.MediaFormat format = AppInfo.Instance.MsbObject.Format;

            // With no format chosen, every text is set to an empty string instead of null, and the
            // method returns before any profile is opened.
            if (format == null)
            {
                m_data.FormatName = "";
                m_data.IconName = "";
                m_data.VideoCodecName = "";
                m_data.AudioCodecName = "";
                return;
            }
            
            // For DVD and Blu-ray the selected profile drives the display: for a format reading
            // "DVD" and a profile reading "High", FormatName becomes "DVD High", and the icon
            // comes from the profile rather than the format.
            if (format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_DVD ||
                format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_BluRay)
            {
                FormatProfile selectedProfile = AppInfo.Instance.MsbObject.Profile;
                m_data.FormatName = format.TranslatedText + " " + selectedProfile.TranslatedText;
                m_data.IconName = selectedProfile.IconName;

                // ProfileIndex selects which raw Profile to open; the using block disposes it once
                // both codec strings have been read, so the strings must be taken inside the
                // block.
                using (Profile rawProfile = format.GetProfile(selectedProfile.ProfileIndex))
                {
                    m_data.VideoCodecName = GetVideoFormatString(rawProfile);
                    m_data.AudioCodecName = GetAudioFormatString(rawProfile);
                }

            }
            else
            {
                m_data.FormatName = format.TranslatedText;
                m_data.IconName = format.IconName;

                // Every other format is described from its first profile, index 0, whatever
                // profile may be selected.
                using (Profile rawProfile = format.GetProfile(0))
                {
                    m_data.VideoCodecName = GetVideoFormatString(rawProfile);
                    m_data.AudioCodecName = GetAudioFormatString(rawProfile);
                }
            }
        }
	    #endregion
        #region Private methods

        private string GetAudioFormatString(Profile rawProfile)
        {
            using (Audio audio = rawProfile.Audio)
            {
                switch (audio.AudioType)
                {
                    // Only the unknown type yields localized text; the named codecs return fixed
                    // strings that are not translated.
                    case Audio.AudioTypeEnum.eAudioTypeUnknown:
                        return Lang._("VideoConverter.FormatOverviewPanel.UnknownAudioFormat", "Unknown");
                    case Audio.AudioTypeEnum.eAudioTypeMp2:
                        return "Mp2";
                    case Audio.AudioTypeEnum.eAudioTypeMp3:
                        return "Mp3"; 
                    case Audio.AudioTypeEnum.eAudioTypeAc3:
                        return "Ac3";
                    case Audio.AudioTypeEnum.eAudioTypeWma:
                        return "Wma";
                    case Audio.AudioTypeEnum.eAudioTypeWav:
                        return "Wav";
                    case Audio.AudioTypeEnum.eAudioTypeWmv3:
                        return "Wmv3";
                    case Audio.AudioTypeEnum.eAudioTypeAac:
                        return "Aac";
                    case Audio.AudioTypeEnum.eAudioTypeVorbis:
                        return "Vorbis";
                    case Audio.AudioTypeEnum.eAudioTypeOpus:
                        return "Opus";
                    default:
                        // An enum value not listed here throws ArgumentOutOfRangeException, which
                        // propagates out of UpdateFromAppInfo after FormatName, IconName and
                        // VideoCodecName have already been updated.
                        throw new System.ArgumentOutOfRangeException();
                }
            }
        }

        private string GetVideoFormatString(Profile rawProfile)
        {
            // A profile whose Video is null shows "-" in place of a codec name.
            if (rawProfile.Video == null)
            {
                return "-";
            }

            using (Video video = rawProfile.Video)
            {
                switch (video.VideoType)
                {
                    // Unknown video maps to localized text as in the audio helper; any unlisted
                    // VideoType throws ArgumentOutOfRangeException.
                    case Video.VideoTypeEnum.eVideoTypeUnknown:
                        return Lang._("VideoConverter.FormatOverviewPanel.UnknownVideoFormat", "Unknown");
                    case Video.VideoTypeEnum.eVideoTypeMpeg4:
                        return "Mpeg4";
                    case Video.VideoTypeEnum.eVideoTypeMpeg2:
                        return "Mpeg2";
                    case Video.VideoTypeEnum.eVideoTypeVc1:
                        return "Vc1";
                    case Video.VideoTypeEnum.eVideoTypeH263:
                        return "H263";
                    case Video.VideoTypeEnum.eVideoTypeH264:
                        return "H264";
                    case Video.VideoTypeEnum.eVideoTypeVp8:
                        return "Vp8";
                    case Video.VideoTypeEnum.eVideoTypeVp9:
                        return "Vp9";
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
        }
        #endregion 
	}


   
	
}
