// Stand-in for Ash_Inet2's BantContentControl, the trial bar that renders an HTML skin; see README.md.
// It shows the skin file in a WPF WebBrowser. It raises no events: the licence never changes.
using System.Windows.Controls;

namespace Ash_Inet
{
    public delegate void BantEventHandler(string sEvent);

    public class BantContentControl : ContentControl
    {
        private readonly Peru.Uri m_skin;
        private readonly WebBrowser m_browser = new WebBrowser();
        private bool m_loaded;

        public event BantEventHandler OnEvent;

        public BantContentControl(Peru.Uri skinHtml)
        {
            m_skin = skinHtml;
            Content = m_browser;
        }

        /// <summary>Loads the skin on the first call; WPF lays the bar out itself.</summary>
        public void Layout()
        {
            if (m_loaded) return;
            m_loaded = true;
            m_browser.Navigate(new System.Uri(m_skin.ToString()));
        }
    }
}
