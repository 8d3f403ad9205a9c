/*
 * Loads the media formats from the profile folder once, at construction, and sorts them into six
 * per-category collections by their MediaFormatSubType. The constructor opens MediaFormats at
 * AppInfo.Instance.ProfileBasePath and wraps each matching entry in a new MediaFormat. It disposes
 * the source container whether or not loading succeeds. Each public getter resets the icons of its
 * collection's items and then hands back that same collection, so the lists are built only once
 * and every caller shares them.
 */
using System.Collections.ObjectModel;
using MovieStudio.Interop.Profile;
using Peru;
using static VideoConverter.Enumerations.Categories;

namespace VideoConverter.Classes
{
    public class FormatManager
    {
        /// <summary>
        /// Both DVD and Blu-ray subtypes go into the DVD/Blu-ray list.
        /// </summary>
        private readonly MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum[] m_dvdBluRayArray = {MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_DVD, MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_BluRay};

        /// <summary>
        /// These six lists are filled only by the constructor and are never replaced, so each
        /// getter always returns the same instance.
        /// </summary>
        private readonly ObservableCollection<MediaFormat> m_dvdBluRayFormats = new ObservableCollection<MediaFormat>();
        private readonly ObservableCollection<MediaFormat> m_devicesFormats = new ObservableCollection<MediaFormat>();
        private readonly ObservableCollection<MediaFormat> m_uploadFormats = new ObservableCollection<MediaFormat>();
        private readonly ObservableCollection<MediaFormat> m_convertFormats = new ObservableCollection<MediaFormat>();
        private readonly ObservableCollection<MediaFormat> m_audioFormats = new ObservableCollection<MediaFormat>();
        private readonly ObservableCollection<MediaFormat> m_gamingFormats = new ObservableCollection<MediaFormat>();

        public FormatManager()
        {
            Uri fileNamePath = AppInfo.Instance.ProfileBasePath;
            var mediaFormats = new MediaFormats(fileNamePath);

            try
            {
                // Formats are read by index from 0 to FormatCount - 1, so each list keeps the
                // order of the source container.
                for (int formatIndex = 0; formatIndex < mediaFormats.FormatCount; formatIndex++)
                {
                    var mediaFormat = mediaFormats.GetFormat(formatIndex);
                    mediaFormat.IgnoreDefaultDestructorWarnings = true;
                    // A DVD or Blu-ray subtype adds one entry here and then leaves the loop; the
                    // chain below is tested separately, not as an else of this check.
                    for (int cat = 0; cat < m_dvdBluRayArray.Length; cat++)
                    {
                        if (mediaFormat.MediaFormatSubType == m_dvdBluRayArray[cat])
                        {
                            m_dvdBluRayFormats.Add(new MediaFormat(mediaFormat));
                            break;
                        }
                    }

                    // At most one branch of this chain adds the format. A subtype that matches
                    // none of these checks, nor the DVD/Blu-ray array above, is skipped and
                    // appears in no list.
                    if (mediaFormat.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Device)
                    {
                        m_devicesFormats.Add(new MediaFormat(mediaFormat));
                    }
                    else if (mediaFormat.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Upload)
                    {
                        m_uploadFormats.Add(new MediaFormat(mediaFormat));
                    }
                    else if (mediaFormat.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Convert)
                    {
                        m_convertFormats.Add(new MediaFormat(mediaFormat));
                    }
                    else if (mediaFormat.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_AudioConvert)
                    {
                        m_audioFormats.Add(new MediaFormat(mediaFormat));
                    }
                    else if (mediaFormat.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.msb_Gaming)
                    {
                        m_gamingFormats.Add(new MediaFormat(mediaFormat));
                    }
                }
            }
            finally
            {
                // Runs even when GetFormat or a wrapper constructor throws, so the container is
                // released. The exception still leaves the constructor, and no FormatManager is
                // created.
                mediaFormats.Dispose();
            }            
        }

        public ObservableCollection<MediaFormat> GetDvdBluRayFormats()
        {
            return getDefaultList(m_dvdBluRayFormats);
        }

        public ObservableCollection<MediaFormat> GetDevicesFormats()
        {
            return getDefaultList(m_devicesFormats);
        }

        public ObservableCollection<MediaFormat> GetUploadFormats()
        {
            return getDefaultList(m_uploadFormats);
        }

        public ObservableCollection<MediaFormat> GetConvertFormats()
        {
            return getDefaultList(m_convertFormats);
        }

        public ObservableCollection<MediaFormat> GetAudioFormats()
        {
            return getDefaultList(m_audioFormats);
        }

        /// <summary>
        /// Calls UpdateIcon(false) on every item before returning, so any icon state set by an
        /// earlier caller is reset on each get. The collection itself is returned, not a copy, so
        /// adding or removing items through the result changes what later calls see.
        /// </summary>
        private ObservableCollection<MediaFormat> getDefaultList(ObservableCollection<MediaFormat> list)
        {
            foreach (var mediaFormat in list)
            {
                mediaFormat.UpdateIcon(false);
            }
            return list;
        }

        public ObservableCollection<MediaFormat> GetGamingFormats()
        {
            return getDefaultList(m_gamingFormats);
        }
    }
}
