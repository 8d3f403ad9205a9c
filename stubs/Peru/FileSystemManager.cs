// Stand-in for the Peru library (file-system and utility framework): the virtual file system,
// here the local file system through .NET; see README.md.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Peru
{
    /// <summary>an enumeration of URIs</summary>
    public class Enum : global::System.IDisposable
    {
        internal readonly Queue<Uri> items;

        internal Enum(IEnumerable<Uri> items)
        {
            this.items = new Queue<Uri>(items);
        }

        public bool HasMore()
        {
            return items.Count > 0;
        }

        public void Dispose() { }
    }

    public static class FileSystemManager
    {
        /// <summary>the drives (Windows) or mount points</summary>
        public static Enum GetRootURIEnum()
        {
            return new Enum(Directory.GetLogicalDrives().Select(d => Pathes.NativePathToUri(d)));
        }

        public static Uri GetNextRootURI(Enum e)
        {
            return e.items.Dequeue();
        }

        /// <summary>the file or folder, or null if it doesn't exist</summary>
        public static FileObject GetFileObject(Uri uri)
        {
            string path = Pathes.UriToNativePath(uri);
            if (File.Exists(path))
                return new FileObject(new FileInfo(path));
            if (Directory.Exists(path))
                return new FileObject(new DirectoryInfo(path));
            return null;
        }

        /// <summary>walks the entries of a folder; the cursor is the current entry</summary>
        public static FileObjectCursor CreateVirtualFolderContentsCursor(Uri folder)
        {
            return new FileObjectCursor(new DirectoryInfo(Pathes.UriToNativePath(folder)));
        }
    }

    public class FileObject : global::System.IDisposable
    {
        protected FileSystemInfo info;

        internal FileObject(FileSystemInfo info)
        {
            this.info = info;
        }

        public Uri GetURI()
        {
            return Pathes.NativePathToUri(info.FullName);
        }

        /// <summary>the icon is looked up from the item itself (see PeruImageObject)</summary>
        public Uri GetIconURI(bool bOpen)
        {
            return GetURI();
        }

        public string GetName()
        {
            return info.Name.Length > 0 ? info.Name : info.FullName;
        }

        public bool IsFolder()
        {
            return info is DirectoryInfo;
        }

        public bool IsFile()
        {
            return info is FileInfo;
        }

        public bool IsHidden()
        {
            return (info.Attributes & FileAttributes.Hidden) != 0 || info.Name.StartsWith(".");
        }

        /// <summary>a folder of the file system, not a virtual one</summary>
        public bool MightContainNonVirtualItems()
        {
            return IsFolder();
        }

        public void Dispose() { }
    }

    public class FileObjectCursor : FileObject
    {
        private readonly IEnumerator<FileSystemInfo> entries;

        internal FileObjectCursor(DirectoryInfo folder)
            : base(folder)
        {
            entries = folder.Exists ? folder.EnumerateFileSystemInfos().GetEnumerator() : Enumerable.Empty<FileSystemInfo>().GetEnumerator();
        }

        /// <summary>moves to the next entry; false at the end</summary>
        public bool Next()
        {
            try
            {
                if (!entries.MoveNext())
                    return false;
            }
            catch (global::System.UnauthorizedAccessException)
            {
                return false;
            }
            info = entries.Current;
            return true;
        }
    }
}
