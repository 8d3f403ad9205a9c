// Stand-in for the Peru library (file-system and utility framework): the Win32 shell and zip
// file systems; see README.md.
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Peru.FileSystems
{
    /// <summary>shell ids are not produced by this stand-in, so only file URIs convert</summary>
    public class FileSystemWin32 : global::System.IDisposable
    {
        public Uri ToFileUri(Uri uri)
        {
            return uri != null && uri.Scheme == "file" ? uri : null;
        }

        public void Dispose() { }
    }

    /// <summary>reads a zip file; its entries are named zipUri/entry</summary>
    public class ZipFileSystem : global::System.IDisposable
    {
        private readonly Uri zipUri;
        private readonly ZipArchive archive;

        public ZipFileSystem(Uri zipUri)
        {
            this.zipUri = zipUri;
            archive = ZipFile.OpenRead(Pathes.UriToNativePath(zipUri));
        }

        /// <summary>the files at the top of the archive</summary>
        public Enum CreateRootURIEnum()
        {
            return new Enum(archive.Entries.Where(e => e.Name.Length > 0 && e.Name == e.FullName)
                .Select(e => new Uri(zipUri, new Uri(global::System.Uri.EscapeDataString(e.Name)))));
        }

        public Uri GetNext(Enum e)
        {
            return e.items.Dequeue();
        }

        public void CopyFile(Uri source, Uri destination)
        {
            archive.GetEntry(source.Filename).ExtractToFile(Pathes.UriToNativePath(destination), true);
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
