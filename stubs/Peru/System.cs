// Stand-in for the Peru library (file-system and utility framework): Peru.System works on the
// local file system through .NET; see README.md.
using System.Diagnostics;
using System.IO;
using SpecialFolder = System.Environment.SpecialFolder;

namespace Peru
{
    public static class System
    {
        /// <summary>Both naming forms of the callers are listed.</summary>
        public enum UserFilesFolderTypes
        {
            My,
            UserFilesFolderType_Desktop,
            ApplicationSettingsAppData,
            Movies,
            Videos,
            FAVORITES_FOLDER,
            NETWORKPLACES_FOLDER
        }

        private static string Native(Uri uri)
        {
            return Pathes.UriToNativePath(uri);
        }

        public static Uri GetMainExecutableFile()
        {
            return Pathes.NativePathToUri(Process.GetCurrentProcess().MainModule.FileName);
        }

        public static Uri GetUserFilesFolder(UserFilesFolderTypes type)
        {
            SpecialFolder folder = SpecialFolder.MyDocuments;
            switch (type)
            {
                case UserFilesFolderTypes.UserFilesFolderType_Desktop: folder = SpecialFolder.DesktopDirectory; break;
                case UserFilesFolderTypes.ApplicationSettingsAppData: folder = SpecialFolder.ApplicationData; break;
                case UserFilesFolderTypes.Movies:
                case UserFilesFolderTypes.Videos: folder = SpecialFolder.MyVideos; break;
                case UserFilesFolderTypes.FAVORITES_FOLDER: folder = SpecialFolder.Favorites; break;
                case UserFilesFolderTypes.NETWORKPLACES_FOLDER: folder = SpecialFolder.NetworkShortcuts; break;
            }
            string path = global::System.Environment.GetFolderPath(folder);
            if (path.Length == 0)
                path = global::System.Environment.GetFolderPath(SpecialFolder.UserProfile);
            return Pathes.NativePathToUri(path);
        }

        public static bool FileExists(Uri uri)
        {
            return uri != null && File.Exists(Native(uri));
        }

        public static bool FolderExists(Uri uri)
        {
            return uri != null && Directory.Exists(Native(uri));
        }

        /// <summary>creates the folder with all folders above it</summary>
        public static void CreateFolder(Uri uri, bool bFailIfExists)
        {
            if (bFailIfExists && FolderExists(uri))
                throw new IOException("folder exists: " + Native(uri));
            Directory.CreateDirectory(Native(uri));
        }

        public static void DeleteFile(Uri uri)
        {
            File.Delete(Native(uri));
        }

        public static void DeleteNonEmptyFolder(Uri uri)
        {
            if (FolderExists(uri))
                Directory.Delete(Native(uri), true);
        }

        public static long GetFileSize(Uri uri)
        {
            try
            {
                return new FileInfo(Native(uri)).Length;
            }
            catch (global::System.Exception e)
            {
                throw new FileCouldNotBeOpenedException(Native(uri), e);
            }
        }

        /// <summary>creates an empty file in the temp folder</summary>
        public static Uri CreateTempFile(string sPrefix, string sExtension)
        {
            string path = Path.Combine(Path.GetTempPath(), sPrefix + global::System.Guid.NewGuid().ToString("N") + sExtension);
            File.Create(path).Dispose();
            return Pathes.NativePathToUri(path);
        }

        /// <summary>creates a new folder in the temp folder</summary>
        public static Uri CreateTempFolder(string sPrefix, string sSuffix)
        {
            string path = Path.Combine(Path.GetTempPath(), sPrefix + global::System.Guid.NewGuid().ToString("N") + sSuffix);
            Directory.CreateDirectory(path);
            return Pathes.NativePathToUri(path + Path.DirectorySeparatorChar);
        }

        /// <summary>replaces characters that a Windows path can't hold; bIsFilename also replaces \ / :</summary>
        public static string FixInvalidCharsInPath(string sPath, string sReplacement, bool bIsFilename)
        {
            var result = new global::System.Text.StringBuilder();
            foreach (char c in sPath)
            {
                bool invalid = c < 32 || "\"<>|*?".IndexOf(c) >= 0 || (bIsFilename && "\\/:".IndexOf(c) >= 0);
                if (invalid)
                    result.Append(sReplacement);
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }

    public class FileCouldNotBeOpenedException : global::System.Exception
    {
        public FileCouldNotBeOpenedException(string sPath, global::System.Exception inner)
            : base("File could not be opened: " + sPath, inner)
        {
        }
    }
}
