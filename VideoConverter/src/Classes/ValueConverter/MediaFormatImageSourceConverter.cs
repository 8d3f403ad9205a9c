/*
 * A binding converter that loads the image named by a string, resolved against the folder above
 * the profile base path, and falls back to placeholder.png in that same folder. Null, a value that
 * is not a string, or a missing placeholder return null; the missing placeholder also writes an
 * info line to the log.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Common.Logging.Interfaces;

namespace VideoConverter.Classes.ValueConverter
{
    public class MediaFormatImageSourceConverter : IValueConverter
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            Type type = value.GetType();
            if (type != typeof (string))
            {
                return null;
            }
            var sFileName = (string) value;

            // File names are resolved against ParentFolderURI of the profile base path, not
            // against the base path itself.
            Peru.Uri baseUri = AppInfo.Instance.ProfileBasePath;
            var imageUri = new Peru.Uri(baseUri.ParentFolderURI, new Peru.Uri(sFileName));
            if ((Peru.System.FileExists(imageUri)))
            {
                // A new BitmapImage is created on every call; unlike the cache in Utils, nothing
                // is reused here.
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(imageUri.ToString()));
            }
            imageUri = new Peru.Uri(baseUri.ParentFolderURI, new Peru.Uri("placeholder.png"));
            if ((Peru.System.FileExists(imageUri)))
            {
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(imageUri.ToString()));
            }
            // By this point imageUri holds the placeholder path, so the log line names the
            // placeholder, not the requested file.
            log.Info("Following uri file does not exist: " + imageUri);

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
