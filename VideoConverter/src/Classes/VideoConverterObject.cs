/*
 * Holds the current conversion job: the chosen category, media format and profile, the list of
 * source movies, the target location and the upload type. Its properties are plain get/set with no
 * change notification; only the movie list's own collection events tell views of updates.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using MovieStudio.Interop.Profile;
using Peru;
using static VideoConverter.Enumerations.Categories;

namespace VideoConverter.Classes
{
    public class VideoConverterObject
    {
        #region Member
        private Category m_category;
        private MovieStudio.Interop.Profile.MediaFormat m_format;
        private FormatProfile m_profile;
        private ObservableCollection<MovieItem> m_movieItemList = new ObservableCollection<MovieItem>();
        private Uri m_targetUri;
        private UploadType m_uploadType;
        #endregion

        #region Delete file from m_movieItemList
        public void DeleteMovieItem(MovieItem deleteItem)
        {
            // Removing an item that is not in the list does nothing, because
            // ObservableCollection.Remove just returns false.
            m_movieItemList.Remove(deleteItem);
        }
        #endregion

        #region Clear
        public void Clear()
        {
           // Invoke runs the reset on the application dispatcher and waits for it to finish, so
           // the list's change events fire on the UI thread whatever thread calls Clear.
           // UploadType is left as it is. Category goes back to msb_None, which
           // FormatFactory.GetFormatList treats as the favourites list.
           Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    m_category = Category.msb_None;
                    m_format = null;
                    m_profile = null;
                    m_movieItemList.Clear();
                    m_targetUri = null;
                })
           );
        }
        #endregion

        public Category Category
        {
            get { return m_category; }
            set { m_category = value; }
        }

        public MovieStudio.Interop.Profile.MediaFormat Format
        {
            get { return m_format; }
            set { m_format = value; }
        }

        public FormatProfile Profile
        {
            get { return m_profile; }
            set { m_profile = value; }
        }

        public ObservableCollection<MovieItem> MovieItemList
        {
            get { return m_movieItemList; }
            // Setting this swaps the instance: code holding the old collection keeps seeing the
            // old one, and later calls to Clear and DeleteMovieItem act on the new one.
            set { m_movieItemList = value; }
        }

        public Uri TargetUri
        {
            get { return m_targetUri; }
            set { m_targetUri = value; }
        }

        public UploadType UploadType
        {
            get { return m_uploadType; }
            set { m_uploadType = value; }
        }
    }
}
