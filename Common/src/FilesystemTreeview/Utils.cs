/*
 * Helpers for folder tree code: one checks a URI's scheme, and the other turns a Peru image into a
 * WPF bitmap.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common.Logging.Classes;

namespace Common.FilesystemTreeview{
  public class utils{
    public static bool uriHasScheme(Peru.Uri uri, string scheme){
      if (uri == null)
        return false;

      string sScheme = uri.Scheme;
      if (sScheme == null)
        return false;

      // string.CompareTo compares using the current culture and is case-sensitive; a null scheme
      // argument makes CompareTo return 1, so the result is false.
      return (sScheme.CompareTo(scheme) == 0);
    }




    public static BitmapSource LoadIcon(Peru.Uri iconUri){
      Peru.PeruImageObject image = Peru.PeruImageObject.LoadIcon(iconUri);
      if (image == null)
        return null;

      int nWidth   = image.GetWidth();
      int nHeight  = image.GetHeight();
      if ( (nWidth == 0) || (nHeight == 0) )
        return null;

      int nStride = image.GetStride();
      if (nStride < 1)
        return null;

      // The bitmap is fixed at 96 dpi Bgra32, so the source buffer is read as BGRA pixel rows that
      // lie nStride bytes apart.
      WriteableBitmap bitmap = new WriteableBitmap(
        nWidth, 
        nHeight, 
        96.0, // dpi
        96.0, // dpi
        PixelFormats.Bgra32, 
        null);

      bitmap.Lock();
      System.IntPtr ptr = image.GetBuffer();
      // The whole buffer is copied in one call, as nStride * nHeight bytes; for example, a 16x16
      // icon with a 64-byte stride copies 1024 bytes.
      bitmap.WritePixels(
        new System.Windows.Int32Rect(0,0,nWidth,nHeight),
        ptr,
        nStride * nHeight, 
        nStride);

      bitmap.Unlock();

      return bitmap;
    }
  }
}
