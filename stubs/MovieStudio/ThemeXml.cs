// Stand-in for the MovieStudio video engine (MovieStudio.Interop.dll); see README.md.
// Disc menu themes: each sub-folder of the theme folder that holds a theme.xml is one theme.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MovieStudio.Interop.ThemeXml
{
    public class ThemeManager : IDisposable
    {
        private readonly string[] m_themes;

        public ThemeManager(string themeFolder)
        {
            string folder = FfTools.NativePath(new Peru.Uri(themeFolder));
            m_themes = Directory.Exists(folder)
                ? Directory.GetDirectories(folder).Where(d => File.Exists(Path.Combine(d, "theme.xml"))).OrderBy(d => d).ToArray()
                : new string[0];
        }

        public int ThemeCount { get { return m_themes.Length; } }

        public ThemeXml GetTheme(int index) { return new ThemeXml(m_themes[index]); }

        public void Dispose() { }
    }

    /// <summary>theme.xml: &lt;theme id="..." text="..."/&gt;, beside it preview.png.</summary>
    public class ThemeXml : IDisposable
    {
        private readonly XElement m_theme;
        private readonly string m_folder;

        internal ThemeXml(string folder)
        {
            m_folder = folder;
            m_theme = XDocument.Load(Path.Combine(folder, "theme.xml")).Root;
        }

        public string TextID { get { return (string)m_theme.Attribute("id") ?? ""; } }
        public string DefaultText { get { return (string)m_theme.Attribute("text") ?? ""; } }
        public Peru.Uri PreviewURI { get { return Peru.Pathes.NativePathToUri(Path.Combine(m_folder, "preview.png")); } }
        public Peru.Uri ThemeURI { get { return Peru.Pathes.NativePathToUri(Path.Combine(m_folder, "theme.xml")); } }

        public void Dispose() { }
    }
}
