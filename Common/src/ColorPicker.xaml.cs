/*
 * Lets the user pick a color by pressing and dragging over the bitmap painted as the control's
 * Background ImageBrush, and marks the chosen spot with the crossCanvas element. The mouse
 * handlers use m_bMouseDown to gate updatePixel. That method reads the pixel under the pointer,
 * stores its color and moves the cross there. Setting SelectedColor from code works the other way:
 * updateCrossByColor searches the bitmap for the closest pixel and places the cross on it. A
 * resize repeats that search so the cross follows the scaled image.
 */
namespace Common
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// True only between a left press inside the control and the next button release or mouse
        /// leave, so plain hovering never changes the color.
        /// </summary>
        private bool m_bMouseDown;
        public static readonly string SelectedColorPropertyName = "SelectedColor";

        public ColorPicker()
        {
            InitializeComponent();
            m_bMouseDown = false;
        }

        private void notifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private System.Drawing.Color m_selectedColor;
        public event PropertyChangedEventHandler PropertyChanged;

        public System.Drawing.Color SelectedColor
        {
            get
            {
                return m_selectedColor;
            }
            set
            {
                m_selectedColor = value;
                updateCrossByColor(m_selectedColor);
                notifyPropertyChanged(SelectedColorPropertyName);
            }
        }

        /// <summary>
        /// Scans every pixel, taken as four bytes in B, G, R, A order, for the smallest squared
        /// distance to the color. Because the test is strict less-than, ties keep the first match
        /// in row order. Alpha counts toward the distance.
        /// </summary>
        private void updateCrossByColor(System.Drawing.Color color)
        {
            BitmapSource source = getBitmapSource();
            if (source == null)
                return;

            byte[] bits = new byte[source.PixelWidth * source.PixelHeight * 4];
            source.CopyPixels(bits, source.PixelWidth * 4, 0);
            
            double minDiff = double.MaxValue;

            int bestIndex = 0;
            for (int i = 0; i < bits.Length; i += 4)
            {
                double diff = 
                    (color.B - bits[i + 0]) * (color.B - bits[i + 0]) +
                    (color.G - bits[i + 1]) * (color.G - bits[i + 1]) +
                    (color.R - bits[i + 2]) * (color.R - bits[i + 2]) +
                    (color.A - bits[i + 3]) * (color.A - bits[i + 3]);
                if (diff < minDiff)
                {
                    minDiff = diff;
                    bestIndex = i;
                }
            }
            // Turns the byte index back into a pixel position, with the integer divisions giving
            // the row. With PixelWidth 100 and bestIndex 1208 this gives pixel 302, row 3 and
            // column 2, so xPercent1 is 0.02 and yPercent1 is 3 / PixelHeight.
            double y1 = bestIndex / 4 / source.PixelWidth;
            double yPercent1 = y1 / source.PixelHeight;
            double xPercent1 = (bestIndex / 4 - y1 * source.PixelWidth) / source.PixelWidth;

            // Scales the position to the rendered size and subtracts half the cross size so the
            // cross is centered on the pixel.
            double newXMargin = xPercent1 * ActualWidth - crossCanvas.Width / 2;
            double newYMargin = yPercent1 * ActualHeight - crossCanvas.Height / 2;

            crossCanvas.Margin = new Thickness(newXMargin, newYMargin, 0, 0);
        }

        private BitmapSource getBitmapSource()
        {
            ImageBrush bg = Background as ImageBrush;
            if (bg == null)
                return null;
            
            return bg.ImageSource as BitmapSource;
        }

        private void updatePixel()
        {
            BitmapSource source = getBitmapSource();
            if (source == null)
                return;
            
            System.Windows.Point point = Mouse.GetPosition(this);

            double xPercent = point.X / ActualWidth;
            double yPercent = point.Y / ActualHeight;

            // A pointer on the right or bottom edge gives a percent of 1, so the result is
            // clamped. With 200 pixels and X equal to ActualWidth, 200 becomes 199.
            int x = Math.Min((int)(source.PixelWidth * xPercent), source.PixelWidth - 1);
            int y = Math.Min((int)(source.PixelHeight * yPercent), source.PixelHeight - 1);

            CroppedBitmap croppedBitmap = new CroppedBitmap(source, new Int32Rect(x, y, 1, 1));
            byte[] pixel = new byte[4];
            croppedBitmap.CopyPixels(pixel, 4, 0);
            // Pixels that are not fully opaque are ignored, and both the color and the cross stay
            // unchanged.
            if (pixel[3] != 255)
                return;

            // Writes the field rather than the property, so the nearest-pixel search is skipped
            // and the cross stays exactly under the pointer. FromArgb with three arguments gives
            // the color full alpha.
            m_selectedColor = System.Drawing.Color.FromArgb(pixel[2], pixel[1], pixel[0]);
            notifyPropertyChanged(SelectedColorPropertyName);

            double xMargin = point.X - crossCanvas.Width / 2;
            double yMargin = point.Y - crossCanvas.Height / 2;

            crossCanvas.Margin = new Thickness(xMargin, yMargin, 0, 0);
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!m_bMouseDown)
                return;

            updatePixel();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_bMouseDown = true;
            updatePixel();
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_bMouseDown = false;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            m_bMouseDown = false;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateCrossByColor(m_selectedColor);
        }
    }
}
