/*
 * Builds the list of output formats shown for a category. Each named category goes straight to one
 * of ProfileManager's per-category getters. The None category instead builds a favourites list: it
 * calls GetFormatList again for the other categories and keeps only the items marked Favorite. The
 * parameterless overload reads the current category from AppInfo.Instance.MsbObject at call time.
 */
using System.Collections.ObjectModel;
using System.Linq;
using MovieStudio.Interop.Profile;
using Peru;
using static VideoConverter.Enumerations.Categories;

namespace VideoConverter.Classes
{
    public class FormatFactory
    {
        #region GetFormatList
        /// <summary>
        /// The category is read on every call, so the result follows MsbObject.Category as it
        /// changes.
        /// </summary>
        public ObservableCollection<MediaFormat> GetFormatList()
        {
            return GetFormatList(AppInfo.Instance.MsbObject.Category);
        }
        #endregion

        #region GetFavorites
        private ObservableCollection<MediaFormat> GetFavorites()
        {
            var list = new System.Collections.Generic.List<MediaFormat>();
            // Visits each Category value once; the order of the enum does not matter, because the
            // result is sorted at the end.
            foreach (Category category in System.Enum.GetValues(typeof(Category)))
            {
                switch (category)
                {
                    case Category.msb_Devices:
                    case Category.msb_Gaming:
                        // For Devices and Gaming, favourites are checked per profile, with one
                        // MediaFormat built for each profile inside each format. For example, a
                        // format with three profiles, two of them marked Favorite, adds two
                        // entries, each pairing that format with one of those profiles.
                        foreach (var categoryFormat in GetFormatList(category))
                        {
                            foreach (MovieStudio.Interop.Profile.Profile profileContent in categoryFormat.Format)
                            {
                                var format = categoryFormat.Format;
                                format.IgnoreDefaultDestructorWarnings = true;
                                profileContent.IgnoreDefaultDestructorWarnings = true;
                                var mediaFormat = new MediaFormat(format, profileContent);
                                if (mediaFormat.Favorite) list.Add(mediaFormat);
                            }
                        }
                        break;
                    case Category.msb_None:
                        // GetFormatList(None) is this favourites list itself, so None is skipped.
                        continue;
                    default:
                        // Other categories are filtered as whole formats, so the kept items are
                        // the getter's own objects rather than new wrappers.
                        var mediaFormatList = GetFormatList(category);
                        foreach (var mediaFormat in mediaFormatList)
                            if (mediaFormat.Favorite) list.Add(mediaFormat);
                        break;
                }
            }

            // A new collection, ordered by TranslatedText, is returned on each call, so sorting
            // never reorders the per-category lists it was gathered from.
            return new ObservableCollection<MediaFormat>(
                    list.OrderBy(element => element.TranslatedText).ToList());
        }
        #endregion

        #region GetFormatList(Category category)
        /// <summary>
        /// Favourites are built on demand for None, the favourites header. Any category not listed
        /// below returns null, so callers must check the result.
        /// </summary>
        public ObservableCollection<MediaFormat> GetFormatList(Category category)
        {
            // Handled before the switch, so None never reaches the default branch.
            if (category == Category.msb_None) return GetFavorites();

            // Each case returns the ProfileManager getter's collection as it comes, with no
            // filtering or copying here.
            switch (category)
            {
                case Category.msb_DVD_BluRay:
                    return AppInfo.Instance.ProfileManager.GetDvdBluRayFormats();
                case Category.msb_Devices:
                    return AppInfo.Instance.ProfileManager.GetDevicesFormats();
                case Category.msb_Upload:
                    return AppInfo.Instance.ProfileManager.GetUploadFormats();
                case Category.msb_Convert:
                    return AppInfo.Instance.ProfileManager.GetConvertFormats();
                case Category.msb_AudioConvert:
                    return AppInfo.Instance.ProfileManager.GetAudioFormats();
                case Category.msb_Gaming:
                    return AppInfo.Instance.ProfileManager.GetGamingFormats();
                default:
                    return null;
            }
        }
        #endregion
    }
}
