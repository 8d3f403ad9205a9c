using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Common
{
    /// <summary>
    /// Helpers of the application base and the windows.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// kills every other running process of the given executable name
        /// </summary>
        public static void FindAndKillProcess(string sExeName)
        {
            int currentId = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(sExeName)))
            {
                if (process.Id != currentId)
                    process.Kill();
            }
        }

        /// <summary>
        /// the file name of the uri's last element, e.g. "app.exe"
        /// </summary>
        public static string GetFilenameFromUri(Peru.Uri uri)
        {
            return uri.Filename;
        }

        /// <summary>
        /// the mouse position in screen pixels
        /// </summary>
        public static Point MousePosition
        {
            get
            {
                System.Drawing.Point p = System.Windows.Forms.Control.MousePosition;
                return new Point(p.X, p.Y);
            }
        }

        /// <summary>
        /// the icon of a file object, or null; the size is the one the icon is shown at
        /// </summary>
        public static ImageSource LoadIcon(Peru.Uri iconUri, System.Drawing.Size size)
        {
            return FilesystemTreeview.utils.LoadIcon(iconUri);
        }
    }
}
