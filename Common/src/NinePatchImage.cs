/*
 * Redraws whenever ImageSource or ScaleSizes change, because both are registered with
 * AffectsRender. It cuts the bitmap into a 3×3 grid of source rectangles and draws each one into
 * the matching cell of a target grid built from ActualWidth and ActualHeight. The same ScaleSizes
 * numbers are used as bitmap pixels for the source cuts and as layout units for the target cuts.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Common
{
    /// <summary>
    /// Draws an image as nine patches: the corners keep their size, the edges and the middle
    /// stretch. ScaleSizes is the width of the fixed border in image pixels.
    /// </summary>
    public class NinePatchImage : FrameworkElement
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(BitmapSource), typeof(NinePatchImage),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ScaleSizesProperty =
            DependencyProperty.Register("ScaleSizes", typeof(Thickness), typeof(NinePatchImage),
                new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsRender));

        public BitmapSource ImageSource
        {
            get { return (BitmapSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public Thickness ScaleSizes
        {
            get { return (Thickness)GetValue(ScaleSizesProperty); }
            set { SetValue(ScaleSizesProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            BitmapSource image = ImageSource;
            // With no image, nothing is drawn.
            if (image == null)
                return;

            Thickness b = ScaleSizes;
            // The (int) casts below truncate fractional borders to whole pixels.
            int w = image.PixelWidth, h = image.PixelHeight;
            // source columns/rows in pixels and target columns/rows in units
            int[] sx = { 0, (int)Math.Min(b.Left, w), (int)Math.Max(w - b.Right, Math.Min(b.Left, w)), w };
            // Each border is capped at the image size, and the inner cut never falls before the
            // outer one, so no cell gets a negative width. E.g. w=30 with Left=Right=10 gives
            // {0,10,20,30}, while w=15 gives {0,10,10,15}, leaving the middle column empty.
            int[] sy = { 0, (int)Math.Min(b.Top, h), (int)Math.Max(h - b.Bottom, Math.Min(b.Top, h)), h };
            // The same clamping is applied to the element's actual size. A zero-size element gives
            // all-zero cuts, and every cell is skipped.
            double[] tx = { 0, Math.Min(b.Left, ActualWidth), Math.Max(ActualWidth - b.Right, Math.Min(b.Left, ActualWidth)), ActualWidth };
            double[] ty = { 0, Math.Min(b.Top, ActualHeight), Math.Max(ActualHeight - b.Bottom, Math.Min(b.Top, ActualHeight)), ActualHeight };

            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 3; col++)
                {
                    int pw = sx[col + 1] - sx[col], ph = sy[row + 1] - sy[row];
                    // Cells without source pixels or without target area are skipped instead of
                    // being cropped or drawn.
                    if (pw <= 0 || ph <= 0 || tx[col + 1] <= tx[col] || ty[row + 1] <= ty[row])
                        continue;
                    // A new CroppedBitmap is built for each cell on every render.
                    var patch = new CroppedBitmap(image, new Int32Rect(sx[col], sy[row], pw, ph));
                    dc.DrawImage(patch, new Rect(tx[col], ty[row], tx[col + 1] - tx[col], ty[row + 1] - ty[row]));
                }
        }
    }
}
