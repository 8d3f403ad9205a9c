/*
 * A clickable top-menu item that shows a label and a normal/hover icon pair for one main command,
 * and forwards clicks on it to the main window. Setting MainCommand loads both icons and binds
 * IsEnabled to the command's binding from MainWindow.Instance. Mouse enter and leave start
 * storyboards taken from the control's resources.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using PrivacyProtector.classes;
using PrivacyProtector.classes.utils;
using Image = System.Windows.Controls.Image;

#endregion

namespace PrivacyProtector {
    /// <summary>
    ///   Interaction logic for TopMenuItem.xaml
    /// </summary>
    public partial class TopMenuItem : UserControl {
        /// <summary>
        /// Typed as object, and its change callback copies each new value straight into the label's
        /// Content.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof (object),
                                        typeof (TopMenuItem), new PropertyMetadata(null, OnTextPropertyChanged));

        /// <summary>
        /// Decides which icons load, where IsEnabled is bound, and which command a click sends.
        /// </summary>
        private MainCommands m_MainCommand;

        public TopMenuItem() {
            InitializeComponent();
            MouseDown += userControl_MouseDown;
            InitIcon();
        }
        /// <summary>
        /// Subscribes to MouseDown only when bEnableEvents is true. With false, the item still
        /// shows its command but sends nothing on click.
        /// </summary>
        public TopMenuItem(bool bEnableEvents)
        {
            InitializeComponent();
            if (bEnableEvents)
            {
                MouseDown += userControl_MouseDown;
            }
            InitIcon();
        }

        public MainCommands MainCommand {
            get { return m_MainCommand; }
            set {
                m_MainCommand = value;
                // Reloads the icons and rebinds IsEnabled so they follow the new command.
                InitIcon();
            }
        }

        public static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((TopMenuItem) d).label.Content = e.NewValue;
        }

        public object Text {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void InitIcon() {
            if (m_MainCommand != MainCommands.NONE) {
                // File names come from the enum member's name plus a suffix, so member X gives
                // "X_hover.png" and "X_normal.png".
                string uriString = common.getResourceUriDpiDependent(m_MainCommand + "_hover.png");
                iconactive.Source = new BitmapImage(new Uri(uriString, UriKind.Relative));
                uriString = common.getResourceUriDpiDependent(m_MainCommand + "_normal.png");
                iconnormal.Source = new BitmapImage(new Uri(uriString, UriKind.Relative));
                // The binding is set only outside design mode.
                if (!DesignerProperties.GetIsInDesignMode(this))
                    SetBinding(
                        IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(m_MainCommand));
            } else {
                // NONE clears both images but leaves any IsEnabled binding that was set earlier.
                iconnormal.Source = null;
                iconactive.Source = null;
            }
        }

        private void userControl_MouseDown(object sender, MouseButtonEventArgs e) {
            MainWindow.Instance.HandleMainCommand(m_MainCommand);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e) {
            // Resource keys are matched exactly, including the different capitalisation of the two
            // storyboard names.
            BeginStoryboard((Storyboard) Resources["StoryBoardMouseEnter"]);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e) {
            BeginStoryboard((Storyboard) Resources["StoryboardMouseLeave"]);
        }
    }
}
