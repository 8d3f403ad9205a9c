/*
 * A WPF window base class that adds three things: modal display with an owner, fitting a window
 * rectangle to a monitor, and centering on a parent window or on the primary screen. Monitor
 * lookups use the Windows Forms Screen list, and the first screen whose bounds contain the point
 * being tested is the one used. The rectangle correction changes its caller's values in place
 * through ref parameters.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Ash_Lang2.Interop;
using LangID2.Interop;
using System.Windows.Forms;

namespace Common
{
    public class AshWindowBase : System.Windows.Window
    {
        public AshWindowBase() : base()
        {

        }

        public void translateOnWindowLoaded(object sender, RoutedEventArgs e)
        {
        }

        public Boolean ShowModal(Window parent)
        {
            this.Owner = parent;
            this.ShowInTaskbar = false;
            // Making the window owned and hiding it from the taskbar before ShowDialog keeps it
            // tied to the parent; a null dialog result counts as false.
            return this.ShowDialog() ?? false;
        }

        protected void correctWindowCoordinates(ref int nX, ref int nY, ref int nWidth, ref int nHeight)
        {
            // Only the position's screen matters; the size is cut so the right and bottom edges
            // stay in that screen's working area, e.g. nX 1800, width 400, working area right 1920
            // gives width 120.
            foreach (Screen s in Screen.AllScreens)
            {
                if (s.Bounds.Contains(nX, nY))
                {
                    nWidth = Math.Min(nWidth , s.WorkingArea.Right - nX);
                    nHeight = Math.Min(nHeight , s.WorkingArea.Bottom - nY);
                    return;
                }
            }

            // No screen contains the top-left point, so the window is reset to the primary working
            // area's corner at a fixed 1024 by 768.
            nX = Screen.PrimaryScreen.WorkingArea.Left;
            nY = Screen.PrimaryScreen.WorkingArea.Top;
            nWidth = 1024;
            nHeight = 768;
            return;
        }

        /// <summary>
        /// The form VideoConverter calls (with false); it corrects the rectangle as the form above.
        /// </summary>
        protected void correctWindowCoordinates(ref int nX, ref int nY, ref int nWidth, ref int nHeight, bool bOption)
        {
            correctWindowCoordinates(ref nX, ref nY, ref nWidth, ref nHeight);
        }

        public void CenterOnParent(Window parent)
        {
            // Without a parent, the window is centered in the primary screen's working area.
            if (parent == null)
            {
                Screen screen = Screen.PrimaryScreen;
                this.Left = screen.WorkingArea.X + (screen.WorkingArea.Width - this.Width) / 2.0;
                this.Top = screen.WorkingArea.Y + (screen.WorkingArea.Height - this.Height) / 2.0;
                return;
            }
            
            if(parent.WindowState == WindowState.Maximized)
            {
                // A maximized parent's screen is found from its Left and Top; if no screen
                // contains that point, this window's position is left unchanged.
                foreach(Screen s in Screen.AllScreens)
                {
                    if(s.Bounds.Contains((int)parent.Left, (int)parent.Top))
                    {
                        this.Left = s.WorkingArea.X + (s.WorkingArea.Width - this.Width) / 2.0;
                        this.Top = s.WorkingArea.Y + (s.WorkingArea.Height - this.Height) / 2.0;
                        return;
                    }
                }
                return;
            }
            else
            {
                // The window is centered over the parent's rectangle, e.g. parent Left 100, Width
                // 800, own Width 400 gives Left 300.
                this.Left = parent.Left + ((parent.Width - this.Width) / 2.0);
                this.Top = parent.Top + ((parent.Height - this.Height) / 2.0);
            }
        }
   }
}
