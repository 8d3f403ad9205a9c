// Stand-in for the MovieStudio video engine (MovieStudio.Interop.dll); see README.md.
// The engine object: start-up, settings, and the file types it reads. Work goes to ffmpeg.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MovieStudio.Interop
{
    public enum Filetypes { FILE_ANY, Supported }

    public enum MovieStudioNvEncSupport { NotAvailable, Available }

    /// <summary>What the engine can encode.</summary>
    public class MovieStudioFeatures
    {
        public bool EnableMultiChannelEncoding { get; internal set; }
        public bool X264Enabled { get; internal set; }
        public bool Mpeg2Enabled { get; internal set; }
    }

    /// <summary>File extensions, each with its dot (".mp4").</summary>
    public class FileExtensions : IDisposable, IEnumerable<string>
    {
        private readonly List<string> m_extensions;
        internal FileExtensions(IEnumerable<string> extensions) { m_extensions = extensions.ToList(); }
        public IEnumerator<string> GetEnumerator() { return m_extensions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Dispose() { }
    }

    public class Moviestudio
    {
        private static readonly Moviestudio s_instance = new Moviestudio();
        public static Moviestudio Instance { get { return s_instance; } }

        private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".mov", ".avi", ".mkv", ".webm", ".wmv", ".flv", ".mpg", ".mpeg", ".vob", ".ts", ".m2ts", ".mts", ".3gp", ".ogv" };
        private static readonly string[] AudioExtensions = { ".mp3", ".m4a", ".aac", ".wav", ".wma", ".ogg", ".flac", ".opus", ".ac3", ".mp2" };

        private MovieStudioFeatures m_features;

        public bool IsBoxedEncoder { get; set; }
        public Peru.Uri AutosaveURI { get; set; }
        public Peru.Uri TempBaseURI { get; set; }
        public Peru.Uri ProfileBaseURI { get; set; }
        public Peru.Uri EffectBaseURI { get; set; }
        public Peru.Uri PreviewSkinUri { get; set; }
        public MovieStudioNvEncSupport NvEncSupport { get { return MovieStudioNvEncSupport.NotAvailable; } }
        public MovieStudioNvEncSupport IntelEncSupport { get { return MovieStudioNvEncSupport.NotAvailable; } }

        /// <summary>0 lets the program start.</summary>
        public int OnBeforeStartup(int reserved, string arguments) { return 0; }

        public void OnAddProxyLogManager(IntPtr logManager) { }

        public void InitGUI(string appName, string productNumber, string version, bool isBeta, string registryKey, string language) { }

        /// <summary>True when ffmpeg and ffprobe can be run.</summary>
        public bool Init()
        {
            try
            {
                foreach (string program in new[] { "ffmpeg", "ffprobe" })
                    using (Process p = FfTools.Start(program, "-version"))
                    {
                        p.StandardOutput.ReadToEnd();
                        p.WaitForExit();
                        if (p.ExitCode != 0) return false;
                    }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Deinit() { }

        public bool Check3DDevice() { return true; }
        public bool CheckAudioDevice() { return true; }
        public bool OnWindowShown(System.Windows.Window mainWindow) { return true; }
        public void StartBlockScreensaver() { }
        public void StopBlockScreensaver() { }

        public void SetCurrentLanguage(string language) { }

        /// <summary>Lists the encoders of ffmpeg once, and tells from them what can be encoded.</summary>
        public MovieStudioFeatures GetFeatures()
        {
            if (m_features == null)
            {
                string encoders = "";
                try
                {
                    using (Process p = FfTools.Start("ffmpeg", "-hide_banner -encoders"))
                    {
                        encoders = p.StandardOutput.ReadToEnd();
                        p.WaitForExit();
                    }
                }
                catch (Exception) { }
                m_features = new MovieStudioFeatures
                {
                    EnableMultiChannelEncoding = encoders.Contains(" aac "),
                    X264Enabled = encoders.Contains(" libx264 "),
                    Mpeg2Enabled = encoders.Contains(" mpeg2video ")
                };
            }
            return m_features;
        }

        public FileExtensions GetFileExtensions(Filetypes type)
        {
            return new FileExtensions(VideoExtensions.Concat(AudioExtensions));
        }

        #region settings: one "name=value" line each in the user's MovieStudio/moviestudio.ini
        private static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MovieStudio", "moviestudio.ini");

        private Dictionary<string, string> ReadSettings()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(SettingsFile))
                foreach (string line in File.ReadAllLines(SettingsFile))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            return values;
        }

        public string LoadString(string name, string defaultValue)
        {
            lock (this)
            {
                string value;
                return ReadSettings().TryGetValue(name, out value) ? value : defaultValue;
            }
        }

        public void StoreString(string name, string value)
        {
            lock (this)
            {
                Dictionary<string, string> values = ReadSettings();
                values[name] = (value ?? "").Replace("\r", "").Replace("\n", " ");
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllLines(SettingsFile, values.Select(v => v.Key + "=" + v.Value));
            }
        }
        #endregion
    }
}
