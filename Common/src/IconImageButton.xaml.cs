/*
 * Draws a clickable icon over a background image that changes with hover and press, using
 * storyboards from the control's resources. Four bitmap dependency properties push their images
 * into named elements of the XAML. A change to any of them except the click image, and any border
 * change, recomputes the control's size as the icon size plus the border on each side. The border
 * lives both in the IconBorder dependency property and in a backing field that the getter reads;
 * the property callback keeps the two in step. Click is raised on the press, and every mouse
 * handler does nothing while the control is disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Common
{
    /// <summary>
    /// Interaction logic for IconImageButton.xaml
    /// </summary>
    public partial class IconImageButton : UserControl
    {
        /// <summary>
        /// Each image property's callback copies its bitmap into a named element of the XAML; all
        /// four default to null.
        /// </summary>
        public static readonly DependencyProperty IconImageSourceProperty =
            DependencyProperty.Register(
                "IconImageSource",
                typeof(BitmapSource),
                typeof(IconImageButton),
            new PropertyMetadata(null, OnIconImageSourceChanged));
        public static readonly DependencyProperty NormalImageSourceProperty =
            DependencyProperty.Register(
                "NormalImageSource",
                typeof(BitmapSource),
                typeof(IconImageButton),
            new PropertyMetadata(null, OnNormalImageSourceChanged));
        public static readonly DependencyProperty HoverImageSourceProperty =
            DependencyProperty.Register(
                "HoverImageSource",
                typeof(BitmapSource),
                typeof(IconImageButton),
            new PropertyMetadata(null, OnHoverImageSourceChanged));
        public static readonly DependencyProperty ClickImageSourceProperty =
            DependencyProperty.Register(
                "ClickImageSource",
                typeof(BitmapSource),
                typeof(IconImageButton),
            new PropertyMetadata(null, OnClickImageSourceChanged));
        /// <summary>
        /// The property default is the 4-unit border the constructor sets in the backing field,
        /// so any other border set on a new button runs the changed callback.
        /// </summary>
        public static readonly DependencyProperty IconBorderProperty =
            DependencyProperty.Register(
                "IconBorder",
                typeof(Thickness),
                typeof(IconImageButton),
            new PropertyMetadata(new Thickness(4.0), OnIconBorderChanged));

        public BitmapSource IconImageSource
        {
            get { return (BitmapSource)GetValue(IconImageSourceProperty); }
            set { SetValue(IconImageSourceProperty, value); }
        }

        public BitmapSource ClickImageSource
        {
            get { return (BitmapSource)GetValue(ClickImageSourceProperty); }
            set { SetValue(ClickImageSourceProperty, value); }
        }

        public BitmapSource NormalImageSource
        {
            get { return (BitmapSource)GetValue(NormalImageSourceProperty); }
            set { SetValue(NormalImageSourceProperty, value); }
        }

        public BitmapSource HoverImageSource
        {
            get { return (BitmapSource)GetValue(HoverImageSourceProperty); }
            set { SetValue(HoverImageSourceProperty, value); }
        }

        /// <summary>
        /// The getter reads the field, not the dependency property; the callback copies values set
        /// through XAML, bindings or styles into the same field.
        /// </summary>
        public Thickness IconBorder 
        { 
            get { return m_sIconBorder; } 
            set 
            {
                m_sIconBorder = value;
                SetValue(IconBorderProperty, m_sIconBorder);
            } 
        }

        private Thickness m_sIconBorder;
        /// <summary>
        /// Icon size in DIPs, a 4 by 4 placeholder until an icon image arrives.
        /// </summary>
        private Size m_sIconSize;

        public event EventHandler Click;

        public IconImageButton()
        {
            InitializeComponent();

            // Matches the IconBorder property default; the icon size stays a placeholder until
            // IconImageSource is set.
            m_sIconBorder = new Thickness(4.0);
            m_sIconSize = new Size(4.0, 4.0);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!IsEnabled)
                return;

            BeginStoryboard((Storyboard)Resources["MouseEnterStoryboard"]);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsEnabled)
                return;

            BeginStoryboard((Storyboard)Resources["MouseLeaveStoryboard"]);
            // Playing the release storyboard here means a press dragged off the control does not
            // leave the pressed look.
            if (ClickImageSource != null)
                BeginStoryboard((Storyboard)Resources["MouseUpStoryboard"]);
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Disabled controls skip the storyboards and raise no Click.
            if (!IsEnabled)
                return;
            if (ClickImageSource != null)
                BeginStoryboard((Storyboard)Resources["MouseDownStoryboard"]);

            // Click fires on the press, before any release, so a press that then moves off the
            // control still counts.
            if (Click != null)
                Click(this, EventArgs.Empty);
            // Marking the press handled keeps ancestors' handlers that skip handled events from
            // also acting on it.
            e.Handled = true;
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled)
                return;
            if (ClickImageSource != null)
                BeginStoryboard((Storyboard)Resources["MouseUpStoryboard"]);

            e.Handled = true;
        }

        /// <summary>
        /// Passes the border to each image element that exists, then sets the control's size.
        /// Example: a 32 by 32 icon with a border of 4 on each side gives 40 by 40, and with no
        /// icon, 4 plus 8 gives 12 by 12.
        /// </summary>
        private static void HandleUpdateSize(IconImageButton button)
        {
            if (button.NormalImage != null)
                button.NormalImage.ScaleSizes = button.m_sIconBorder;
            if (button.HoverImage != null)
                button.HoverImage.ScaleSizes = button.m_sIconBorder;
            if (button.ClickImage != null)
                button.ClickImage.ScaleSizes = button.m_sIconBorder;

            button.Width = button.m_sIconSize.Width + button.m_sIconBorder.Left + button.m_sIconBorder.Right;
            button.Height = button.m_sIconSize.Height + button.m_sIconBorder.Top + button.m_sIconBorder.Bottom;
        }
        public static void OnIconBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IconImageButton button = (IconImageButton)d;
            Thickness thickness = (Thickness)e.NewValue;
            // Copies the new value into the field the getter reads, before resizing.
            button.m_sIconBorder = thickness;
            HandleUpdateSize(button);
        }

        public static void OnIconImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IconImageButton button = (IconImageButton)d;
            BitmapSource bitmapSource = (BitmapSource)e.NewValue;
            button.IconImage.Source = bitmapSource;
            // Clearing the icon sets its size back to the constructor's placeholder.
            button.m_sIconSize = (bitmapSource == null) ? new Size(4.0, 4.0) : new Size(bitmapSource.Width, bitmapSource.Height);
            HandleUpdateSize(button);
        }
        public static void OnNormalImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IconImageButton button = (IconImageButton)d;
            BitmapSource bitmapSource = (BitmapSource)e.NewValue;
            button.NormalImage.ImageSource = bitmapSource;
            HandleUpdateSize(button);
        }

        /// <summary>
        /// Unlike the other sources, the click image does not change the control's size.
        /// </summary>
        public static void OnClickImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IconImageButton button = (IconImageButton)d;
            BitmapSource bitmapSource = (BitmapSource)e.NewValue;
            button.ClickImage.ImageSource = bitmapSource;
        }

        public static void OnHoverImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IconImageButton button = (IconImageButton)d;
            BitmapSource bitmapSource = (BitmapSource)e.NewValue;
            button.HoverImage.ImageSource = bitmapSource;
            HandleUpdateSize(button);
        }
    }
}
