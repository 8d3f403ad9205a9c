using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ash_Lang2.Interop;

namespace VideoConverter.Controls.Dialog
{
    /// <summary>
    /// VideoConverters its own version of a messagebox. Must be used to get standardized content, text etc and appearance.
    /// </summary>
    public partial class VideoConverterMessagebox
    {
        /// <summary>
        /// Created only when SecondsToAutoClose is above zero, and set back to null once the
        /// countdown stops or the dialog closes.
        /// </summary>
        private DispatcherTimer m_timer;
        private int m_nSecondsTillClose;

        #region Public methods

        /// <summary>
        /// Show a messagebox
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="sCaption"></param>
        /// <param name="sMessage"></param>
        /// <param name="bShowAbortButton"></param>
        /// <returns></returns>
        public static bool ShowMessage(Window owner, string sCaption, string sMessage, bool bShowAbortButton)
        {
            var dlg = new VideoConverterMessagebox(owner, bShowAbortButton);
            return dlg.HandleShowModal(sCaption, sMessage);
        }

        /// <summary>
        /// Show a messagebox with the OK button only
        /// </summary>
        public static bool ShowMessage(Window owner, string sCaption, string sMessage)
        {
            return ShowMessage(owner, sCaption, sMessage, false);
        }

        /// <summary>
        /// Show a messagebox with "continue" default button. Message box will automatically be canceled if within nSecondsToAutoClose
        /// seconds no action is taken by the user. The result will be bAutoCloseResult
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="sCaption"></param>
        /// <param name="sMessage"></param>
        /// <param name="nSecondsToAutoClose"></param>
        /// <param name="bAutoCloseResult"></param>
        /// <returns></returns>
        public static bool ShowMessage(Window owner, string sCaption, string sMessage, int nSecondsToAutoClose, bool bAutoCloseResult = true)
        {
            // The auto-closing variant always shows the abort button, so the user can answer
            // before the countdown runs out.
            var dlg = new VideoConverterMessagebox(owner, true)
            {
                SecondsToAutoClose = nSecondsToAutoClose,
                AutoCloseResult = bAutoCloseResult
            };

            return dlg.HandleShowModal(sCaption, sMessage);
        }

        /// <summary>
        /// Show a messagebox with "Show Logfile" button.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="sCaption"></param>
        /// <param name="sMessage"></param>
        /// <param name="sLogFileContent"></param>
        /// <returns></returns>
        public static bool ShowMessage(Window owner, string sCaption, string sMessage, string sLogFileContent)
        {
            // The log file variant never shows the abort button.
            var dlg = new VideoConverterMessagebox(owner, false)
            {
                LogFileContent = sLogFileContent
            };
            return dlg.HandleShowModal(sCaption, sMessage);
        }
        #endregion

        #region Construction
        public VideoConverterMessagebox(Window owner, bool bShowAbortButton) 
        {
            InitializeComponent();
            AutoCloseRemainingSecondsText = Lang._("MovieShrinkBurn.Dialogs.MessageBox.AutoContinueLabel", "Continue in %SECONDS% seconds");
            // Window_ContentRendered starts the countdown only for values above zero, so both -1
            // and 0 mean no automatic closing.
            SecondsToAutoClose = -1;
            AutoCloseResult = true;
            Owner = owner;
            ShowAbortButton = bShowAbortButton;
            LogFileContent = null;
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// Gets or sets the delay in seconds when message box will be automatically closed. Value of -1 (default) means no automatic closing.
        /// </summary>
        public int SecondsToAutoClose { get; set; }

        /// <summary>
        /// Gets or sets the value used for closing messagebox automatically.
        /// </summary>
        public bool AutoCloseResult { get; set; }

        /// <summary>
        /// Gets or sets the message text used for a auto closing message box. Default is: "Continue in %SECONDS% seconds".
        /// Use a %SECONDS% as placeholder for the remaining seconds till anautomatic close.
        /// </summary>
        public string AutoCloseRemainingSecondsText { get; set; }

        /// <summary>
        /// Gets or sets the log file content.
        /// </summary>
        public string LogFileContent { get; set; }
        #endregion

        #region Private methods

        /// <summary>
        /// Executes dialog actuals
        /// </summary>
        /// <param name="sTitle"></param>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        public bool HandleShowModal(string sTitle, string sMessage)
        {
            CaptionLabel.Content = sTitle;
            MessageTextBlock.Text = sMessage;

            var result = this.HandleShowModal();

            // The owner reference is dropped once the modal call has returned.
            Owner = null;
            return result;
        }
        
        #endregion

        #region Event handling

        private void m_timer_Tick(object sender, EventArgs e)
        {
            // The counter drops before the text is updated. With SecondsToAutoClose = 5 the text
            // reads 5, then 4 down to 0, and the dialog closes on the fifth tick, about five
            // seconds after rendering.
            m_nSecondsTillClose--;

            // Window_ContentRendered clears the bottom panel and adds the countdown TextBlock, so
            // it is expected to be the first child.
            if (m_BottomPanel != null && m_BottomPanel.Children.Count > 0)
            {
                var tb = m_BottomPanel.Children[0] as TextBlock;

                if (tb != null)
                {
                    tb.Text = AutoCloseRemainingSecondsText.Replace("%SECONDS%", "" + m_nSecondsTillClose);
                }
            }

            // Close?
            if(m_nSecondsTillClose == 0)
            {
                // Stopped before closing so that no further tick can run against a closing window.
                m_timer.Stop();
                m_timer = null;

                // The tick already runs on the dispatcher thread, so this call executes the close
                // right away.
                Dispatcher.Invoke(new Action(() =>
                    {
                        // DialogResult and Result both receive the configured auto-close value.
                        DialogResult = AutoCloseResult;

                        Result = AutoCloseResult;
                        Close();
                    }));
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops the countdown when the dialog closes first, for example when the user answers
            // before the countdown ends.
            if (m_timer != null)
            {
                m_timer.Stop();
            }

            m_timer = null;

            base.OnClosing(e);
        }

        
        /// <summary>
        /// The countdown starts only after the content is first rendered, so the full time is
        /// counted while the dialog is visible.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (SecondsToAutoClose > 0)
            {
                // Init timer
                m_nSecondsTillClose = SecondsToAutoClose;

                if (m_BottomPanel != null)
                {
                    var tb = new TextBlock();
                    tb.Style = Application.Current.Resources["MovieShrinkBurn.Style.TextBlock"] as Style;
                    tb.Text = AutoCloseRemainingSecondsText.Replace("%SECONDS%", "" + m_nSecondsTillClose);
                    // Whatever the bottom panel held is replaced by the countdown text.
                    m_BottomPanel.Children.Clear();
                    m_BottomPanel.Children.Add(tb);
                }

                m_timer = new DispatcherTimer();
                m_timer.Interval = TimeSpan.FromSeconds(1.0);
                m_timer.Tick += m_timer_Tick;
                m_timer.Start();
            }
        }
        #endregion
    }
}
