using System;
using System.Windows.Forms;
using Peru;

namespace VideoConverter.Classes
{
    /// <summary>
    /// Opens topics of one compiled help file (.chm) in the Windows help viewer; see App.ShowHelp.
    /// </summary>
    public class HelpManager : IDisposable
    {
        private readonly string m_sChmPath;

        private HelpManager(string sChmPath)
        {
            m_sChmPath = sChmPath;
        }

        public static HelpManager CreateHelp(Peru.Uri chmFile)
        {
            return new HelpManager(Pathes.UriToNativePath(chmFile));
        }

        /// <summary>
        /// A topic id such as "msb_help_main_page" opens the page "msb_help_main_page.htm" of the file.
        /// </summary>
        public void ShowTopic(string sTopic)
        {
            Help.ShowHelp(null, m_sChmPath, HelpNavigator.Topic, sTopic + ".htm");
        }

        /// <summary>
        /// The help viewer is a window of its own and stays open.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
