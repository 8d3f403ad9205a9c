/*
 * Shows a small topmost window beside a target element, with an arrow on the chosen side, and
 * fades it in and out through storyboards in its resources. The constructor records the target's
 * screen origin and the placement. The Loaded handler then uses the laid-out content size to
 * position and size the window. ShowHelp starts the show storyboard after the configured delay,
 * and HideHelp plays the close storyboard and closes the window when it completes. AbortShowHelp
 * closes a loaded window at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Peru.GenericHelper;

namespace Common
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : ChromelessWindow
    {
        private UIElement targetElement;
        private HelpPlacements.HelpPlacement placement;
        /// <summary>
        /// Screen origin of the target, taken once in the constructor; later moves of the target do
        /// not reposition the help window.
        /// </summary>
        private Point pointOfTarget = new Point();
        /// <summary>
        /// Delay in milliseconds before the show storyboard starts.
        /// </summary>
        private int offsetMillis;
        private Storyboard storyboard;
        private double extraLeft;
        private double extraTop;

        public HelpWindow()
        {
            InitializeComponent();
        }

        public HelpWindow(UIElement target, HelpPlacements.HelpPlacement place, string message, int offsetMillis, double extraLeft = 0, double extraTop = 0)
        {
            InitializeComponent();
            Init();
            // Resizing and moving are switched off after Init, so presses on the help window start
            // no drag.
            Resizable = false;
            Moveable = false;

            targetElement = target;
            placement = place;
            pointOfTarget = targetElement.PointToScreen(new Point(0, 0));
            helpMessage.Text = message;
            this.offsetMillis = offsetMillis;
            this.extraLeft = extraLeft;
            this.extraTop = extraTop;
            Opacity = 1.0;
            Visibility = System.Windows.Visibility.Hidden;
            Topmost = true;
            Loaded += new RoutedEventHandler(HelpWindow_Loaded);
        }

        /// <summary>
        /// Runs after layout, when LayoutRoot.ActualWidth and ActualHeight hold real sizes; each
        /// placement offsets the target's origin and shows the matching arrow.
        /// </summary>
        void HelpWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Left = pointOfTarget.X;
            Top = pointOfTarget.Y;

            if (placement == HelpPlacements.HelpPlacement.TopLeft)
            {
                arrowBottomLeft.Visibility = System.Windows.Visibility.Visible;
                // Raises the window by the content height plus the arrow height less the bottom
                // margin; a positive extraTop lowers it by that much.
                Top = Top - (LayoutRoot.ActualHeight + arrowBottomLeft.Data.Bounds.Height - LayoutRoot.Margin.Bottom - extraTop);
                Left = Left + extraLeft;
            }

            if (placement == HelpPlacements.HelpPlacement.TopRight)
            {
                arrowBottomRight.Visibility = System.Windows.Visibility.Visible;
                Top = Top - (LayoutRoot.ActualHeight + arrowBottomLeft.Data.Bounds.Height - LayoutRoot.Margin.Bottom - extraTop);
                // Lines the content's right side up with the target's right edge. Example: a
                // 200-wide target, 120-wide content and margins of 5 give an offset of 70 plus
                // extraLeft.
                Left = Left + (targetElement.RenderSize.Width - LayoutRoot.ActualWidth - LayoutRoot.Margin.Right - LayoutRoot.Margin.Left + extraLeft);
            }

            if (placement == HelpPlacements.HelpPlacement.TopCenter)
            {
                arrowBottomLeft.Visibility = System.Windows.Visibility.Visible;
                Top = Top - (LayoutRoot.ActualHeight + extraTop);
                Left = Left + (targetElement.RenderSize.Width / 2);
            }

            if (placement == HelpPlacements.HelpPlacement.BottomLeft)
            {
                arrowTopLeft.Visibility = System.Windows.Visibility.Visible;
                // Bottom placements start half way down the target, not at its bottom edge.
                Top = Top + ((targetElement.RenderSize.Height / 2) + extraTop);
                Left = Left + extraLeft;
            }

            if (placement == HelpPlacements.HelpPlacement.BottomRight)
            {
                arrowTopRight.Visibility = System.Windows.Visibility.Visible;
                Top = Top + ((targetElement.RenderSize.Height / 2) + extraTop);
                Left = Left + (targetElement.RenderSize.Width - LayoutRoot.ActualWidth - LayoutRoot.Margin.Right - LayoutRoot.Margin.Left + extraLeft);
            }

            if (placement == HelpPlacements.HelpPlacement.BottomCenter)
            {
                arrowTopLeft.Visibility = System.Windows.Visibility.Visible;
                Top = Top + ((targetElement.RenderSize.Height / 2) + extraTop);
                Left = Left + (targetElement.RenderSize.Width / 2);
            }

            if (placement == HelpPlacements.HelpPlacement.Center)
            {
                // Center shows no arrow and puts the content's middle on the target's middle.
                Top = Top + ((targetElement.RenderSize.Height / 2) - (LayoutRoot.ActualHeight / 2));
                Left = Left + ((targetElement.RenderSize.Width / 2) - (LayoutRoot.ActualWidth / 2));
            }

            // Sized to content plus arrow plus 10 on each axis, using the top-left arrow's bounds
            // whichever arrow is shown.
            Height = LayoutRoot.ActualHeight + arrowTopLeft.Data.Bounds.Height + 10;
            Width = LayoutRoot.ActualWidth + arrowTopLeft.Data.Bounds.Width + 10;
        }

        public void AbortShowHelp()
        {
            // Closes only a loaded window; before loading, dropping the storyboard reference is
            // all it does.
            storyboard = null;
            if (IsLoaded)
            {
                Close();
            }
        }
        public void ShowHelp()
        {
            storyboard = (Storyboard)Resources["ShowHelp"];
            // A clone gives a modifiable copy, so the delay set here does not change the shared
            // resource.
            storyboard = storyboard.Clone();
            storyboard.BeginTime = TimeSpan.FromMilliseconds(offsetMillis);
            BeginStoryboard(storyboard);
        }

        public void HideHelp()
        {
            Storyboard closeBoard = (Storyboard)Resources["CloseHelp"];
            // A fresh clone per call carries its own Completed handler, so the window closes once
            // this fade finishes.
            closeBoard = closeBoard.Clone();
            closeBoard.Completed += new EventHandler(closeBoard_Completed);
            BeginStoryboard(closeBoard);
        }

        void closeBoard_Completed(object sender, EventArgs e)
        {
            Close();
        }
    }
}
