/*
 * Wraps one theme entry for display. The constructor stores the text key, the default text and
 * both URIs, and looks up the translated text once. The preview image is loaded on first access
 * and then cached.
 */
using Peru;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using Ash_Lang2.Interop;
using MovieStudio.Interop.ThemeXml;
using Uri = Peru.Uri;

namespace VideoConverter.Classes
{
	public class ThemeItem
	{
		private string m_TextId = string.Empty;
		private string m_TextOriginal = string.Empty;
    private string m_TranslatedText = string.Empty;
		private Uri m_PreviewImageUri = null;
    private ImageSource m_PreviewImage = null;
	  private Uri m_ThemeUri = null;

    public ThemeItem(string textId, string textOriginal, Uri previewImage, Uri themeUri)
		{
			m_TextId = textId;
			m_TextOriginal = textOriginal;
			m_PreviewImageUri = previewImage;
			m_ThemeUri = themeUri;
      m_TranslatedText = Lang._(m_TextId, m_TextOriginal);
		}

		public string TextID
		{
			get { return m_TextId; }
		}

		public string TextOriginal
		{
			get { return m_TextOriginal; }
		}

    public string TranslatedText
    {
      get { return m_TranslatedText; }
    }

    public ImageSource PreviewImage
    {
      get
      {
        if (m_PreviewImage != null)
          return m_PreviewImage;
        BitmapImage bmp = new BitmapImage();
        bmp.BeginInit();
        // The Peru Uri is converted to a native path and then to a System.Uri, which WPF's
        // BitmapImage accepts.
        bmp.UriSource = new System.Uri(Pathes.UriToNativePath(m_PreviewImageUri));
        bmp.EndInit();
        // The image is frozen when possible so that it can be used across threads; later reads
        // return the cached instance.
        if (bmp.CanFreeze)
          bmp.Freeze();
        m_PreviewImage = bmp;
        return m_PreviewImage;
      }
    }

    public Uri ThemeUri { get { return m_ThemeUri; } }

	}
}
