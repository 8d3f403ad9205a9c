// Stand-in for the Portal library (YouTube and Dailymotion upload); see README.md.
// The video portals can't be reached from here: login takes the given account, and an upload
// copies the file into <local application data>/Portal/<portal>/<account>/ on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using Portal.Types;

namespace Portal
{
    public static class PortalManager
    {
        /// <summary>"youtube" or "dailymotion"; null for another name.</summary>
        public static object CreatePortalByName(string name)
        {
            switch ((name ?? "").ToLowerInvariant())
            {
                case "youtube": return new Youtube.Youtube();
                case "dailymotion": return new Dailymotion.Dailymotion();
                default: return null;
            }
        }
    }

    /// <summary>An uploaded video.</summary>
    public class Video
    {
        internal Video() { }
    }

    public abstract class PortalBase
    {
        private readonly string m_name;
        private readonly Dictionary<Param, string> m_params = new Dictionary<Param, string>();
        private string m_account;

        internal PortalBase(string name) { m_name = name; }

        public event EventHandler<PortalCallbackEventArgs> Callback;

        public void SetParam(Param param, string value) { m_params[param] = value; }

        /// <summary>Takes the account given by PARAM_OAUTH_KEY; false when none is given.</summary>
        public bool Login(IntPtr parentWindow)
        {
            string account;
            m_params.TryGetValue(Param.PARAM_OAUTH_KEY, out account);
            m_account = string.IsNullOrEmpty(account) ? null : account;
            return m_account != null;
        }

        /// <summary>Copies the file in pieces, telling the callback each piece; null when not logged in, or stopped by the callback.</summary>
        internal string Upload(Peru.Uri file, string title)
        {
            if (m_account == null) return null;
            string source = Peru.Pathes.UriToNativePath(file);
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Portal", m_name, m_account);
            Directory.CreateDirectory(folder);
            string name = string.Join("_", (title ?? "").Split(Path.GetInvalidFileNameChars()));
            string target = Path.Combine(folder, (name.Length > 0 ? name : "video") + Path.GetExtension(source));
            bool stopped = false;
            using (FileStream input = File.OpenRead(source))
            using (FileStream output = File.Create(target))
            {
                var buffer = new byte[1 << 20];
                int read;
                while (!stopped && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    var args = new PortalCallbackEventArgs(output.Length, input.Length);
                    if (Callback != null) Callback(this, args);
                    stopped = !args.Result;
                }
            }
            if (!stopped) return target;
            File.Delete(target);
            return null;
        }
    }
}

namespace Portal.Types
{
    public enum Param { PARAM_OAUTH_SCOPE, PARAM_OAUTH_KEY, PARAM_OAUTH_SECRET, PARAM_OAUTH_REDIRECT_URI }

    public class PortalCallbackEventArgs : EventArgs
    {
        internal PortalCallbackEventArgs(long currentBytes, long totalBytes)
        {
            Data = new TransferData { CurrentBytes = currentBytes, TotalBytes = totalBytes };
            Result = true;
        }

        public TransferData Data { get; private set; }

        /// <summary>Set to false to stop the upload.</summary>
        public bool Result { get; set; }
    }

    public class TransferData
    {
        public long CurrentBytes { get; internal set; }
        public long TotalBytes { get; internal set; }
    }
}

namespace Portal.Youtube
{
    public class Youtube : PortalBase
    {
        public Youtube() : base("youtube") { }

        public Video uploadVideo(Peru.Uri file, string title, string description, List<string> tags)
        {
            return Upload(file, title) == null ? null : new Video();
        }
    }
}

namespace Portal.Dailymotion
{
    public class Dailymotion : PortalBase
    {
        public Dailymotion() : base("dailymotion") { }

        public bool uploadVideo(Peru.Uri file, string title, string description)
        {
            return Upload(file, title) != null;
        }
    }
}
