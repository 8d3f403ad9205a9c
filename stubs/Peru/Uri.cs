// Stand-in for the Peru library (file-system and utility framework); see README.md.
// Peru.Uri holds a file URI ("file:///C:/a/b.txt"), another absolute URI, or a relative path ("a/b.txt").
using System.IO;

namespace Peru
{
    public class Uri : global::System.IDisposable
    {
        private readonly string m_uri;

        public Uri(string uri)
        {
            uri = uri ?? "";
            if (HasSchemePrefix(uri))
                m_uri = new global::System.Uri(uri).AbsoluteUri;
            else if (Path.IsPathRooted(uri))
                m_uri = new global::System.Uri(Path.GetFullPath(uri)).AbsoluteUri;
            else
                m_uri = uri.Replace('\\', '/');
        }

        public Uri(Uri baseUri, Uri relative)
        {
            if (relative.Scheme != null || baseUri.IsEmpty)
                m_uri = relative.m_uri;
            else if (baseUri.Scheme == null)
                m_uri = baseUri.m_uri.TrimEnd('/') + "/" + relative.m_uri;
            else
                m_uri = new global::System.Uri(new global::System.Uri(baseUri.m_uri.TrimEnd('/') + "/"), relative.m_uri).AbsoluteUri;
        }

        /// <summary>Builds a relative URI from its parts; only the path is used by the callers.</summary>
        public Uri(string scheme, string path, string user, string password, string host, string query, string fragment)
            : this(string.IsNullOrEmpty(scheme) ? global::System.Uri.EscapeDataString(path ?? "") : scheme + ":" + path)
        {
        }

        private static bool HasSchemePrefix(string s)
        {
            int colon = s.IndexOf(':');
            if (colon < 2) return false;
            for (int i = 0; i < colon; i++)
                if (!char.IsLetterOrDigit(s[i]) && s[i] != '+' && s[i] != '-' && s[i] != '.') return false;
            return true;
        }

        /// <summary>The scheme ("file", ...) or null for a relative path.</summary>
        public string Scheme
        {
            get { return HasSchemePrefix(m_uri) ? m_uri.Substring(0, m_uri.IndexOf(':')).ToLowerInvariant() : null; }
        }

        public bool IsEmpty { get { return m_uri.Length == 0; } }

        /// <summary>The path part, still escaped.</summary>
        public string EscapedPath
        {
            get { return Scheme == null ? m_uri : new global::System.Uri(m_uri).AbsolutePath; }
        }

        private int LastSlash { get { return m_uri.TrimEnd('/').LastIndexOf('/'); } }

        /// <summary>The last path element, unescaped.</summary>
        public string Filename
        {
            get { return global::System.Uri.UnescapeDataString(m_uri.TrimEnd('/').Substring(LastSlash + 1)); }
        }

        public string Itemname { get { return Filename; } }
        public bool HasItemname { get { return Filename.Length > 0; } }

        public bool HasParentFolder
        {
            get
            {
                if (Scheme == "file")
                {
                    string path = Pathes.UriToNativePath(this);
                    return Path.GetDirectoryName(path.Length > 1 ? path.TrimEnd('/', '\\') : path) != null;
                }
                int slash = LastSlash;
                if (slash < 0) return false;
                string parent = m_uri.Substring(0, slash + 1);
                return !parent.EndsWith("://") && parent != "/";
            }
        }

        /// <summary>The folder above, ending with a slash (its native path ends with a separator).</summary>
        public Uri ParentFolderURI
        {
            get { return HasParentFolder ? new Uri(m_uri.Substring(0, LastSlash + 1)) : null; }
        }

        public bool IsFolder
        {
            get { return Scheme == "file" ? Directory.Exists(Pathes.UriToNativePath(this)) : m_uri.EndsWith("/"); }
        }

        /// <summary>The folder itself, or the folder that holds the file.</summary>
        public Uri FolderURI { get { return IsFolder ? this : ParentFolderURI; } }

        public bool IsChildOf(Uri parent)
        {
            return parent != null && m_uri.TrimEnd('/').StartsWith(parent.m_uri.TrimEnd('/') + "/", global::System.StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString() { return m_uri; }

        public override bool Equals(object obj)
        {
            Uri other = obj as Uri;
            return other != null && string.Equals(m_uri.TrimEnd('/'), other.m_uri.TrimEnd('/'), global::System.StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode() { return m_uri.TrimEnd('/').ToLowerInvariant().GetHashCode(); }

        public void Dispose() { }
    }
}
