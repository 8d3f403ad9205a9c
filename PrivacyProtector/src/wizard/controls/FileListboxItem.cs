/*
 * Wraps a file or folder location as an item for a wizard list box, exposing its selection state,
 * a caption and an icon. Setters raise change notifications through the base class so bound
 * controls refresh. The icon is built once on first read and then cached.
 */
using System.Windows;
using System.Windows.Controls;
using PrivacyProtector.wizard.classes;

using Peru;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Common;

namespace PrivacyProtector.wizard.controls
{
    public class FileListboxItem : BaseBindingItem
    {
        ////////////////////////////////////////////////////////////////////////
        #region protected vars: protected ...

        protected Uri       m_uri;
        protected bool      m_bIsFile;
        protected bool      m_bSelected;
        #endregion

        ///////////////////////////////////////////////////////////////////////
        #region private vars: private ...

        private ImageSource _icon;

        #endregion

        ///////////////////////////////////////////////////////////////////////
        #region public vars: public ...

        public Uri          _iconUri;
        #endregion

        ///////////////////////////////////////////////////////////////////////
        #region constructors: FileListboxItem...

        public FileListboxItem(Uri uri, bool bFile)
        {
            m_bIsFile       = bFile;
            m_bSelected     = false;
            m_uri           = uri;
            _icon           = null;
            _iconUri        = null;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////
        #region properties: SelectedOpacity, Selected, uri, FileItemIcon, FileItemCaption

        public double SelectedOpacity
        {
            get
            {
                // Gives a binding-ready opacity: 0.0 hides the selection visual, 1.0 shows it.
                if (!m_bSelected)
                    return 0.0;

                return 1.0;
            }
        }

        public bool Selected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                m_bSelected = value;
                notifyPropertyChanged("Selected");
                // SelectedOpacity is derived from m_bSelected, so it must be announced too, or
                // bound opacity stays stale.
                notifyPropertyChanged("SelectedOpacity");
            }
        }

        public Uri uri
        {
            get
            {
                return m_uri;
            }
            set
            {
                m_uri = value;
                // Only the caption is announced; _icon and _iconUri keep the values cached for the
                // earlier location.
                notifyPropertyChanged("FileItemCaption");
            }
        }

        public ImageSource FileItemIcon
        {
            get
            {
                // A frozen cached icon is returned as is, so the lookup and load below run only
                // until an icon exists.
                if (_icon != null)
                {
                    return _icon;
                }

                if (_iconUri == null)
                {
                    // The file object is disposed right after the icon location is read; a null
                    // result leaves _iconUri null.
                    using (FileObject fso = FileSystemManager.GetFileObject(m_uri))
                    {
                        if (fso != null)
                            _iconUri = fso.GetIconURI(false);
                    }
                }

                if (_iconUri != null)
                {
                    // Requests the icon at 32 by 32 pixels.
                    _icon = Util.LoadIcon(_iconUri, new System.Drawing.Size(32, 32));
                }

                if (_icon == null)
                {
                    // Falls back to a 2 by 2 fully transparent one-bit image, so this getter never
                    // returns null.
                    _icon = BitmapSource.Create(2, 2, 96, 96, PixelFormats.Indexed1,
                      new BitmapPalette(new System.Collections.Generic.List<System.Windows.Media.Color>()
                            {
                                System.Windows.Media.Colors.Transparent
                            }), new byte[] {0, 0, 0, 0}, 1);
                }

                // Freezing makes the image immutable, which WPF requires to share it across
                // threads.
                _icon.Freeze();

                return _icon;
            }
        }

        public string FileItemCaption
        {
            get
            {
                // Items without an item name show an empty caption.
                if (m_uri.HasItemname) 
                    return m_uri.Itemname;

                return "";
            }
        }

        #endregion


    }
}
