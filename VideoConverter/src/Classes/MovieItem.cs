/*
 * Holds one source video for the converter UI: its file facts, a thumbnail from the middle of the
 * video, codec IDs, and user edits such as rotation, mirroring and colour adjustments. Load fills
 * the item in two steps: VideoSource supplies geometry, duration and the picture, then MediaFile
 * supplies codec IDs. On failure Load returns false instead of throwing. Setters raise
 * INotifyPropertyChanged so WPF bindings refresh, and several also announce derived properties
 * such as HasModifications, ResolutionLabel or MovieIcon.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Amf2_Mediainfo.Interop;
using Common.Logging.Classes;
using MovieStudio.Interop.Video;
using Peru;
using Uri = Peru.Uri;

namespace VideoConverter.Classes
{
    public class MovieItem : INotifyPropertyChanged
    {
        /// <summary>
        /// AudioChannelCount starts at -1 and Load sets it to 0 only after the video has opened, so
        /// -1 means Load never got that far.
        /// </summary>
        public MovieItem()
        {
            AudioChannelCount = -1;
            Resolution = "";

            VideoStreamCodec = 0;
            AudioStreamCodec = 0;
        }

        /// <summary>
        /// Returns true only when the file opened and reported a non-negative duration; any
        /// exception is logged and turned into false. Values assigned before a failure, such as
        /// SourceUri, FileSize or Resolution, stay on the item.
        /// </summary>
        public bool Load(Uri sourceUri)
        {
            try
            {
                m_bIsSelected = false;

                // video file size
                m_sTargetSize = "0MB";
                SourceUri = sourceUri;
                var size = Peru.System.GetFileSize(SourceUri);
                // 1048576 is 1024 × 1024, so a file of 5,242,880 bytes shows as "5MB".
                size /= 1048576;
                FileSize = size + "MB";

                using (var videoSource = new VideoSource(SourceUri, false))
                {
                    if (!videoSource.IsOpened) videoSource.Open();

                    Resolution = videoSource.Width + @" x " + videoSource.Height;
                    // ConvertedResolution starts equal to the source resolution, which also makes
                    // ResolutionLabel show the resolution caption.
                    ConvertedResolution = Resolution;

                    // label
                    m_sLabel = Pathes.GetFileNameWithoutExtension(SourceUri);

                    Duration = videoSource.Duration;
                    AudioChannelCount = 0;

                    FrameRateNum = videoSource.FrameRateNum;
                    FrameRateDen = videoSource.FrameRateDen;
                    Width = videoSource.Width;
                    Height = videoSource.Height;
                    PixelAspectNum = videoSource.PixelAspectNum;
                    PixelAspectDen = videoSource.PixelAspectDen;
                    // par is the pixel aspect ratio times Height/Width; the products are integer,
                    // and the division is done in double. Example for 720 x 576 with pixel aspect
                    // 16/15: par = 9216 / 10800 ≈ 0.853, SquarePixelWidth = (int)(720 × 0.853) =
                    // 614, and ar = 614.4 / 576 ≈ 1.067.
                    var par = (double) (videoSource.PixelAspectNum*videoSource.Height)/
                              (videoSource.PixelAspectDen*videoSource.Width);
                    SquarePixelWidth = (int) (Width*par);
                    SquarePixelHeight = Height;
                    double ar = videoSource.Width*par/videoSource.Height;

                    // Any ar from 0 up to 1.5555555555555554 counts as not 16:9, so the 1.067
                    // above gives Is169 = false. A zero PixelAspectDen, Width or Height makes ar
                    // infinite or NaN instead of throwing, and both fail this test, so Is169
                    // becomes true.
                    if (ar >= 0 && ar <= 1.5555555555555554)
                    {
                        Is169 = false;
                    }
                    else
                    {
                        Is169 = true;
                    }

                    // Apart from an exception, a negative Duration is the only case where Load
                    // returns false.
                    if (videoSource.Duration < 0)
                    {
                        videoSource.Close();
                        return false; // error: no duration available
                    }


                    // Seeks to the middle of the video, so the thumbnail comes from there. If no
                    // picture comes back, VideoPicture keeps its previous value.
                    videoSource.SkipToTime(videoSource.Duration/2.0);
                    using (var videoPicture = videoSource.getNextPicture(true))
                    {
                        if (videoPicture != null)
                        {
                            VideoPicture = videoPicture.CreateBitmapSource();
                            // OriginalVideoPicture keeps the untransformed frame, so each Rotation
                            // change builds its transform from this frame instead of stacking on
                            // the last result.
                            OriginalVideoPicture = VideoPicture;
                        }
                    }
                    videoSource.Close(); // no greater need for this object

                    // mediafile to get audio and video file format and codec
                    // of source file
                    try
                    {
                        // Codec probing is optional. Any failure here is swallowed, the codec IDs
                        // keep their earlier value (0 from the constructor), and Load still
                        // returns true. Only the first video stream and the first audio stream are
                        // read.
                        using (var info = new MediaFile(SourceUri))
                        {
                            if (info.VideoStreamCount > 0)
                            {
                                using (var stream = info.GetVideoStream(0))
                                {
                                    VideoStreamCodec = stream.CodecID;
                                }
                            }
                            if (info.AudioStreamCount > 0)
                            {
                                using (var stream = info.GetAudioStream(0))
                                {
                                    AudioStreamCodec = stream.CodecID;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (FileCouldNotBeOpenedException ex)
            {
                Log.Exception(ex);
                return false;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
            return true;
        }

        public bool IsSingleFile
        {
            get { return m_bIsSingleFile; }
            set
            {
                m_bIsSingleFile = value;
                OnPropertyChanged("IsSingleFile");
            }
        }

        /// <summary>
        /// The label getters fetch their text through Lang._ each time they are read, so raising
        /// these names makes bound views fetch the text again in the new language.
        /// </summary>
        public void UpdateLabelsOnLanguageChange()
        {
            OnPropertyChanged("SuccessfullyConvertedLabel");
            OnPropertyChanged("CodecLabel");
            OnPropertyChanged("DurationLabel");
            OnPropertyChanged("ResolutionLabel");
            OnPropertyChanged("SizeLabel");
            OnPropertyChanged("SourceFileLabel");
            OnPropertyChanged("DestinationFileLabel");
        }

        #region  System.ComponentModel.INotifyPropertyChanged Member
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        public Stream.CodecIDs AudioStreamCodec { get; private set; }
        public Stream.CodecIDs VideoStreamCodec { get; private set; }

        public BitmapSource OriginalVideoPicture { get; private set; }
        public BitmapSource VideoPicture { get; private set; }
        
        /// <summary>
        /// Rotation is in radians and is turned into degrees for RotateTransform. It is negated so
        /// that a positive value turns the picture anticlockwise, since WPF angles turn clockwise.
        /// Example: π/2 gives -90°, a quarter turn anticlockwise. The mirror scale is added to the
        /// group first, so it applies before the rotation.
        /// </summary>
        public double Rotation
        {
            get { return m_fRotation; }
            set
            {
                m_fRotation = value;
                var tg = new TransformGroup();
                // The mirror flags are read only here. Setting IsMirrorH or IsMirrorV alone does
                // not rebuild VideoPicture until Rotation is set again.
                tg.Children.Add(new ScaleTransform(IsMirrorH ? -1 : 1, IsMirrorV ? -1 : 1));
                tg.Children.Add(new RotateTransform(-Rotation*180f/Math.PI));
                if (OriginalVideoPicture != null)
                    VideoPicture = new TransformedBitmap(OriginalVideoPicture, tg);
                OnPropertyChanged("Rotation");
                OnPropertyChanged("HasRotation");
                OnPropertyChanged("VideoPicture");
                OnPropertyChanged("HasModifications");
            }
        }

        public bool HasRotation
        {
            // Anything within 0.01 radian of zero counts as no rotation; HasModifications uses the
            // same threshold.
            get { return Math.Abs(m_fRotation) > 0.01; }
        }

        #region Urls
        public Uri SourceUri { get; set; }
        public Uri TargetFileUriAfterConversion { get; set; }
        #endregion

        public bool IsConverted
        {
            get { return m_bIsConverted; }
            set
            {
                m_bIsConverted = value;
                OnPropertyChanged("IsConverted");
            }
        }

        public string SuccessfullyConvertedLabel
        {
            get { return Ash_Lang2.Interop.Lang._("VideoConverter.MovieItem.SuccessfullyConverter", "Video was converted successfully!"); }
        }

        public string CodecLabel
        {
            get { return Ash_Lang2.Interop.Lang._("VideoConverter.MovieItem.Codec", "Codec (V/A):"); }
        }

        #region video information
        public string Label
        {
            get { return m_sLabel; }
            set { m_sLabel = value;} // just for serialization
        }

        public double Duration { get; set; }

        public string DurationLabel
        {
            get { return Ash_Lang2.Interop.Lang._("VideoConverter.MovieItem.Duration", "Duration:"); }
        }

        public string Resolution { get; set; }

        /// <summary>
        /// Picks the caption from whichever converted value is set, resolution first, and is empty
        /// when neither is set. After Load it is the resolution caption, because Load fills
        /// ConvertedResolution.
        /// </summary>
        public string ResolutionLabel
        {
            get
            {
                if (ConvertedResolution != null)
                {
                    return Ash_Lang2.Interop.Lang._("VideoConverter.MovieItem.Resolution", "Resolution:");
                }
                if (ConvertedAudioBitrate != null)
                {                    
                    return Ash_Lang2.Interop.Lang._("VideoConverter.MovieItem.Bitrate", "Bitrate:");
                }
                return "";
            }
        }

        public string DestinationFileLabel
        {
            get { return Ash_Lang2.Interop.Lang._("VideoConverter.MovieItem.DestinationFile", "After conversion"); }
        }
        public string ConvertedResolution
        {
            get { return m_sConvertedResolution; }
            set
            {
                m_sConvertedResolution = value;
                OnPropertyChanged("ConvertedResolution");
                OnPropertyChanged("ResolutionLabel");
            }
        }

        public string ConvertedAudioBitrate
        {
            get { return m_sConvertedAudioBitrate; }
            set
            {
                m_sConvertedAudioBitrate = value;
                OnPropertyChanged("ConvertedAudioBitrate");
                OnPropertyChanged("ResolutionLabel");
            }
        }
        public int AudioChannelCount { get; set; }

        public string FileSize { get; private set; }
        public string SizeLabel
        {
            get { return Ash_Lang2.Interop.Lang._("VideoConverter.MovieItem.Size", "Size:"); }
        }

        public string SourceFileLabel
        {
            get { return Ash_Lang2.Interop.Lang._("VideoConverter.MovieItem.SourceFile", "Source file"); }
        }

        public string TargetSize
        {
            get { return m_sTargetSize; }
            set { m_sTargetSize = value; OnPropertyChanged("TargetSize"); }
        }

        public bool Is169 { get; private set; }

        public int FrameRateNum { get; private set; }
        public int FrameRateDen { get; private set; }
        public int PixelAspectNum { get; private set; }
        public int PixelAspectDen { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int SquarePixelWidth { get; private set; }
        public int SquarePixelHeight { get; private set; }




        /// <summary>
        /// The adjustment setters raise only HasModifications and not their own names, so a binding
        /// to Brightness or its siblings is not told of changes made in code.
        /// </summary>
        public int Brightness
        {
            get { return m_brightness; }
            set
            {
                m_brightness = value;
                OnPropertyChanged("HasModifications");
            }
        }
        public int Saturation
        {
            get { return m_saturation; }
            set
            {
                m_saturation = value;
                OnPropertyChanged("HasModifications");
            }
        }
        public int Sharpness
        {
            get { return m_sharpness; }
            set
            {
                m_sharpness = value;
                OnPropertyChanged("HasModifications");
            }
        }
        public int Gamma
        {
            get { return m_gamma; }
            set { m_gamma = value; OnPropertyChanged("HasModifications"); }
        }
        public int Contrast
        {
            get { return m_contrast; }
            set
            {
                m_contrast = value;
                OnPropertyChanged("HasModifications");
            }
        }

        /// <summary>
        /// The hh custom format shows only the TimeSpan's Hours part, so days are dropped. For
        /// example, 3725 seconds gives "01:02:05", while 90000 seconds (25 hours) gives "01:00:00".
        /// </summary>
        public string DurationTimeString
        {
            get
            {
                var ts = TimeSpan.FromSeconds(Duration);
                return ts.ToString(@"hh\:mm\:ss");
            }
        }
        #endregion

        #region IsSelected
        public bool IsSelected
        {
            get { return m_bIsSelected; }
            // Raises MovieIcon rather than IsSelected, because the icon key chosen below depends
            // on selection.
            set
            {
                m_bIsSelected = value;
                OnPropertyChanged("MovieIcon");
            }
        }
        #endregion

        #region MovieIcon Property (depends on IsSelected)
        public ImageSource MovieIcon
        {
            get
            {

                string stResourceKey;

                // Width picks the icon size: 1440 and up is FullHD, 960 and up is HD, and anything
                // smaller is SD. For example, a selected item 1280 pixels wide looks up
                // "VideoConverter.Style.ContentPage.HD.Selected". A key missing from the
                // application resources gives null.
                if (Width >= 1440)
                {
                    stResourceKey = "VideoConverter.Style.ContentPage.FullHD";
                }
                else if (Width >= 960)
                {
                    stResourceKey = "VideoConverter.Style.ContentPage.HD";
                }
                else
                {
                    stResourceKey = "VideoConverter.Style.ContentPage.SD";
                }
                if (stResourceKey.Length > 0)
                {
                    if (IsSelected) stResourceKey += ".Selected";
                    return (ImageSource)Application.Current.Resources[stResourceKey];
                }
                return null;
            }
        }
        #endregion

        public override string ToString()
        {
            return Label;
        }

        /// <summary>
        /// Returns the item itself, so a binding path can reach the whole object through a named
        /// property.
        /// </summary>
        public MovieItem ThisItem
        {
            get { return this; }
        }


        public bool IsMirrorH
        {
            get { return m_isMirrorH; }
            set
            {
                m_isMirrorH = value;
                OnPropertyChanged("HasModifications");
            }
        }

        public bool IsMirrorV
        {
            get { return m_isMirrorV; }
            set
            {
                m_isMirrorV = value;
                OnPropertyChanged("HasModifications");
            }
        }

        /// <summary>
        /// Recomputed on each read. Every setter of a value used here raises HasModifications, so
        /// bindings read it again.
        /// </summary>
        public bool HasModifications
        {
            get
            {
                return
                    IsMirrorH || IsMirrorV || Brightness != 0 || Saturation != 0 || Sharpness != 0 || Gamma != 0 ||
                    Contrast != 0 || Math.Abs(Rotation) > 0.01;
            }
        }

        private bool m_bIsSelected;
        private string m_sConvertedResolution;
        private string m_sLabel = "";
        private string m_sTargetSize;
        private string m_sConvertedAudioBitrate;
        private bool m_bIsConverted;
        private bool m_bIsSingleFile;

        /// <summary>
        /// One logger shared by all MovieItem instances; Load uses it to record exceptions.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog Log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// The backing fields default to zero and false, so a new item has HasModifications false.
        /// </summary>
        private double m_fRotation;
        private bool m_isMirrorH;
        private bool m_isMirrorV;
        private int m_brightness;
        private int m_saturation;
        private int m_sharpness;
        private int m_gamma;
        private int m_contrast;
    }
}
