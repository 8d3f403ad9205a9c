/*
 * Window that reports how it closed: choosing a format on FormatPage passes true to the handler
 * given at construction, and losing activation while visible passes false; the handler always runs
 * before Close.
 */
using System;
using System.Windows;

namespace VideoConverter
{
    public partial class FormatSelectionWindow
    {
        public delegate void FormatSelectionWindowClosed(bool bFormatSelected);

        public FormatSelectionWindow(FormatSelectionWindowClosed closedHandler)
        {
            InitializeComponent();

            m_closedHandler = closedHandler;
            // Switching away from the window counts as a dismissal without a selection.
            Deactivated += FormatSelectionWindow_Deactivated;

            FormatPage.OnFormatSelected = OnFormatSelected;
        }

        private void OnFormatSelected()
        {
            HandleClose(true);
        }

        private void HandleClose(bool bFormatSelected)
        {
            m_closedHandler(bFormatSelected);
            Close();
        }

        private void FormatSelectionWindow_Deactivated(object sender, EventArgs e)
        {
            // Close only if we are visible.
            if (IsVisible)
            {
                HandleClose(false);
            }
        }


        private readonly FormatSelectionWindowClosed m_closedHandler;
    }
}
