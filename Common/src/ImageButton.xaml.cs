using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace Common
{
    /// <summary>
    /// Eigenes Buttoncontrol mit Bildbeweglichkeit.
    /// </summary>
    public partial class ImageButton
    {
        /// <summary>
        /// Three stacked images; hover and click images start transparent and are faded in over the
        /// normal image.
        /// </summary>
        public static readonly DependencyProperty NormalImageSourceProperty =
            DependencyProperty.Register("NormalImageSource", typeof(ImageSource), typeof(ImageButton),
            new PropertyMetadata(null, OnNormalImageSourceChanged));

        public static readonly DependencyProperty HoverImageSourceProperty =
            DependencyProperty.Register("HoverImageSource", typeof(ImageSource), typeof(ImageButton),
            new PropertyMetadata(null, OnHoverImageSourceChanged));

        public static readonly DependencyProperty ClickImageSourceProperty =
            DependencyProperty.Register("ClickImageSource", typeof(ImageSource), typeof(ImageButton),
            new PropertyMetadata(null, OnClickImageSourceChanged));

        public static void OnNormalImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageButton imagebutton = (ImageButton)d;
            ImageSource src = (ImageSource)e.NewValue;
            imagebutton.NormalImage.Source = src;

            // The button takes the normal image's size; clearing the normal image keeps the
            // size it had.
            if (src == null) return;
            imagebutton.Width = src.Width;
            imagebutton.Height = src.Height;

        }

        public static void OnClickImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageButton imagebutton = (ImageButton)d;
            ImageSource src = (ImageSource)e.NewValue;
            imagebutton.ClickImage.Source = src;
        }

        public static void OnHoverImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageButton imagebutton = (ImageButton)d;
            ImageSource src = (ImageSource)e.NewValue;
            imagebutton.HoverImage.Source = src;
        }

        public ImageButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ClickImage Bildpfad
        /// </summary>
        public ImageSource ClickImageSource
        {
            get
            {
                return (ImageSource)GetValue(ClickImageSourceProperty);
            }
            set
            {
                SetValue(ClickImageSourceProperty, value);
            }
        }

        /// <summary>
        /// NormalImage Bildpfad
        /// </summary>
        public ImageSource NormalImageSource
        {
            get
            {
                return (ImageSource)GetValue(NormalImageSourceProperty);
            }
            set
            {
                SetValue(NormalImageSourceProperty, value);
            }
        }

        /// <summary>
        /// HoverImage Bildpfad
        /// </summary>
        public ImageSource HoverImageSource
        {
            get
            {
                return (ImageSource)GetValue(HoverImageSourceProperty);
            }
            set
            {
                SetValue(HoverImageSourceProperty, value);
            }
        }

        /// <summary>
        /// Wenn Maus ueber das Control faehrt: Storyboard initiieren.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">MouseEvent</param>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Ist der Button deaktiviert, so soll er nichts tun.
            if (!this.IsEnabled)
                return;

            // Einblenden
            this.BeginStoryboard((Storyboard)Resources["MouseEnterStoryboard"]);
        }

        /// <summary>
        /// Wenn Maus weg vom Control muss Storyboard ausgefuehrt werden.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">MouseEvent</param>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Ist der Button deaktiviert, so soll er nichts tun.
            if (!this.IsEnabled)
                return;

            // Ausblenden1
            this.BeginStoryboard((Storyboard)Resources["MouseLeaveStoryboard"]);

            // Clears the pressed look when the mouse leaves while still pressed, since MouseUp
            // would then not arrive here.
            if (ClickImageSource != null)
            {
                // Falls maus-down noch aktiv war (normal image bleibt sonst
                // in click position.)
                this.BeginStoryboard((Storyboard)Resources["MouseUpStoryboard"]);
            }
        }

        /// <summary>
        /// Wenn Maus runterklickt (noch ohne OnClick) ist das Click-Image active.
        /// WICHTIG: Damit's auch was bringt muss eine ClickImage existieren.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">MouseEvent</param>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ist der Button deaktiviert, so soll er nichts tun.
            if (!this.IsEnabled)
                return;

            // Without a click image only the event fires, with no pressed visual.
            if (ClickImageSource != null)
            {
                this.BeginStoryboard((Storyboard)Resources["MouseDownStoryboard"]);
            }

            // Click is raised on mouse down, not on release.
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }

            // Marked handled so the press does not bubble to parent controls.
            e.Handled = true;
        }

        /// <summary>
        /// Um Click-Emulation zu realisieren muessen wir das MouseUp event kapseln.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">MouseEvent</param>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ist der Button deaktiviert, so soll er nichts tun.
            if (!this.IsEnabled)
                return;

            if (ClickImageSource != null)
            {
                this.BeginStoryboard((Storyboard)Resources["MouseUpStoryboard"]);
            }

            e.Handled = true;
        }

        public event EventHandler Click;
    }
}
