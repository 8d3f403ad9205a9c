using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;

namespace VideoConverter.Controls.Dialog
{
    /// <summary>
    /// The About box: product name and version, copyright, and the notices of the libraries the
    /// program uses, one text block each. Closed with its OK button.
    /// </summary>
    public class AboutDialog : BaseDialog
    {
        private readonly StackPanel m_textPanel = new StackPanel { Margin = new Thickness(10) };
        private readonly TextBlock m_productText = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock m_copyrightText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) };

        public AboutDialog(bool isBeta)
        {
            ShowAbortButton = false;
            m_textPanel.Children.Add(m_productText);
            m_textPanel.Children.Add(m_copyrightText);
            if (isBeta)
            {
                addStaticTextBlock(Lang._("VideoConverter.AboutDialog.Beta", "Beta version"));
            }
            Content = new ScrollViewer { Content = m_textPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public string ProductText
        {
            get { return m_productText.Text; }
            set { m_productText.Text = value; }
        }

        public string ProductCopyright
        {
            get { return m_copyrightText.Text; }
            set { m_copyrightText.Text = value; }
        }

        public void addStaticTextBlock(string sText)
        {
            m_textPanel.Children.Add(new TextBlock { Text = sText, TextWrapping = TextWrapping.Wrap });
        }

        /// <summary>
        /// The notice that the video engine uses FFmpeg.
        /// </summary>
        public void addFfmpegText()
        {
            addStaticTextBlock(Lang._("VideoConverter.AboutDialog.Ffmpeg", "This software uses libraries of the FFmpeg project (http://ffmpeg.org) under the LGPLv2.1."));
        }
    }
}
