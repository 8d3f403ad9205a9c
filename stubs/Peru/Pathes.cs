// Stand-in for the Peru library (file-system and utility framework): path and URI conversion; see README.md.
using System.IO;

namespace Peru
{
    public static class Pathes
    {
        public static Uri NativePathToUri(string path)
        {
            return new Uri(path);
        }

        public static string UriToNativePath(Uri uri)
        {
            if (uri == null) return "";
            if (uri.Scheme == null) return uri.ToString().Replace('/', Path.DirectorySeparatorChar);
            return new global::System.Uri(uri.ToString()).LocalPath;
        }

        public static string GetParentFolder(Uri uri)
        {
            return UriToNativePath(uri.ParentFolderURI);
        }

        public static Uri GetParentFolderUri(Uri uri)
        {
            return uri.ParentFolderURI;
        }

        public static bool HasParentFolder(Uri uri)
        {
            return uri.HasParentFolder;
        }

        public static string GetFilename(Uri uri)
        {
            return uri.Filename;
        }

        public static string GetFileNameWithoutExtension(Uri uri)
        {
            return Path.GetFileNameWithoutExtension(uri.Filename);
        }
    }
}
