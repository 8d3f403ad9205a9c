/*
 * Gives a borderless WPF window its own drag-to-move, edge-and-corner resizing, and a maximize
 * that fills the working area of the screen under the mouse. A left-button press decides from the
 * press point whether a drag will move or resize. It also records the press point, window origin
 * and size in screen pixels. Each mouse move then applies the offset from those saved values, and
 * left-button up ends the drag. Drag and maximize arithmetic runs in pixels and divides by the
 * stored DPI scale when writing Left, Top, Width and Height.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Forms = System.Windows.Forms;
using Point = System.Windows.Point;
using Application = System.Windows.Application;

namespace Common
{
    public class ChromelessWindow : AshWindowBase
    {
        /// <summary>
        /// Drag state chosen on left-button down and read by each mouse move; left-button up sets
        /// it back to None.
        /// </summary>
        private enum MouseDownMode
        {
            None,
            Resize,
            Move
        }

        private enum CursorResizePosition
        {
            None,
            TopLeft,
            Top,
            TopRight,
            Right,
            BottomRight,
            Bottom,
            BottomLeft,
            Left
        }
        public bool Resizable { get; set; }
        public bool Moveable { get; set; }
        /// <summary>
        /// Height in DIPs of the band at the top of the window where a press starts a move; 0 lets
        /// a press anywhere in the interior move the window.
        /// </summary>
        public double TopMovableArea { get; set; }
        /// <summary>
        /// When true, dragging neither takes nor releases mouse capture, so moves outside the
        /// window stop reaching these handlers.
        /// </summary>
        public bool DontCaptureMouseEvents { get; set; }
        /// <summary>
        /// Width in DIPs of the resize band along each edge, measured inward from the actual size;
        /// the constructor sets 20.
        /// </summary>
        public double ResizeBorderSize { get; set; }

        /// <summary>
        /// Press point and window origin in screen pixels, both from PointToScreen; a drag adds the
        /// mouse offset to startWindowPosition.
        /// </summary>
        private Point mouseDownPoint;
        private Point startWindowPosition;
        private MouseDownMode mouseDownMode;
        private CursorResizePosition cursorResizePosition;

        private double startWidth;
        private double startHeight;
        /// <summary>
        /// Ratio of the monitor DPI to 96, so 144 DPI gives 1.5; it converts between WPF units and
        /// screen pixels.
        /// </summary>
        private double dpiX = 1.0;
        private double dpiY = 1.0;
        /// <summary>
        /// Saved on maximize in pixels; the point holds Top in X and Left in Y, and restore reads
        /// it back the same way.
        /// </summary>
        private Point windowPositionBeforeMaximized;
        private Size windowSizeBeforeMaximized;

        public event EventHandler WindowMaximized;
        /// <summary>
        /// Backing flag for Maximized; writing it directly changes the flag without moving or
        /// resizing the window.
        /// </summary>
        public bool _maximized;

        public ChromelessWindow()
        {
            // Both axes use the factor for monitor 0, so dpiX and dpiY are always equal and each
            // conversion gives the same result whichever one it divides by.
            dpiX = Peru.SystemInformation.GetMontiorDPI(0) / 96.0;
            dpiY = dpiX;

            Moveable = true;
            DontCaptureMouseEvents = false;

            MouseLeftButtonDown += new MouseButtonEventHandler(ChromelessWindow_MouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(ChromelessWindow_MouseLeftButtonUp);
            MouseMove += new MouseEventHandler(ChromelessWindow_MouseMove);
            TopMovableArea = 0;
            mouseDownMode = MouseDownMode.None;

            windowPositionBeforeMaximized = new Point(0, 0);
            windowSizeBeforeMaximized = new Size(0, 0);
            ResizeBorderSize = 20;
        }

        /// <summary>
        /// Applies the chromeless style and turns resizing on; the constructor does not call it, so
        /// a derived window calls it itself, as HelpWindow does.
        /// </summary>
        protected void Init()
        {
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Resizable = true;
            _maximized = false;
        }

        private void ChromelessWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While maximized, a press starts no drag, so the window can be neither moved nor
            // resized.
            if (!_maximized)
            {
                // A window without a presentation source is not yet shown, and PointToScreen would
                // throw for it.
                if (PresentationSource.FromVisual(this) != null)
                {
                    Point pt = e.GetPosition(this);
                    cursorResizePosition = getCursorPosition(pt);

                    if (cursorResizePosition == CursorResizePosition.None)
                    {
                        // Example: with TopMovableArea 30, a press at Y 12 starts a move and a
                        // press at Y 80 starts nothing.
                        if (Moveable && (TopMovableArea == 0 || TopMovableArea >= pt.Y))
                            mouseDownMode = MouseDownMode.Move;
                    }
                    else if (Resizable)
                    {
                        mouseDownMode = MouseDownMode.Resize;
                    }

                    // Saved even when no drag starts; every later move measures its offset from
                    // these values.
                    mouseDownPoint = this.PointToScreen(e.GetPosition(this));
                    startWindowPosition = this.PointToScreen(new Point(0, 0));
                    startWidth = this.Width * dpiX;
                    startHeight = this.Height * dpiY;
                }
            }
        }

        private void ChromelessWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mouseDownMode = MouseDownMode.None;
        }

        /// <summary>
        /// Tests the four corners before the edges, so a point inside two bands is a corner.
        /// Example with ResizeBorderSize 20 and ActualWidth 300: X 5, Y 5 gives TopLeft; X 150, Y 5
        /// gives Top; X 290 at mid-height gives Right because 290 exceeds 280.
        /// </summary>
        private CursorResizePosition getCursorPosition(Point position)
        {
            if (position.X < ResizeBorderSize && position.Y < ResizeBorderSize)
                return CursorResizePosition.TopLeft;
            if (position.X > ActualWidth - ResizeBorderSize && position.Y < ResizeBorderSize)
                return CursorResizePosition.TopRight;
            if (position.X < ResizeBorderSize && position.Y > ActualHeight - ResizeBorderSize)
                return CursorResizePosition.BottomLeft;
            if (position.X > ActualWidth - ResizeBorderSize && position.Y > ActualHeight - ResizeBorderSize)
                return CursorResizePosition.BottomRight;

            if (position.X < ResizeBorderSize)
                return CursorResizePosition.Left;
            if (position.Y < ResizeBorderSize)
                return CursorResizePosition.Top;
            if (position.X > ActualWidth - ResizeBorderSize)
                return CursorResizePosition.Right;
            if (position.Y > ActualHeight - ResizeBorderSize)
                return CursorResizePosition.Bottom;

            return CursorResizePosition.None;
        }

        private void ChromelessWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (PresentationSource.FromVisual(this) != null)
            {
                updateCursor(e.GetPosition(this));
                switch (mouseDownMode)
                {
                    case MouseDownMode.Resize:
                        {
                            // Capture keeps moves arriving after the cursor leaves the window, as
                            // happens in a fast drag.
                            if (!DontCaptureMouseEvents && Mouse.Captured != this)
                                Mouse.Capture(this);
                            handleResize(e.GetPosition(this), cursorResizePosition);
                        }
                        break;
                    case MouseDownMode.Move:
                        {
                            if (!DontCaptureMouseEvents && Mouse.Captured != this)
                                Mouse.Capture(this);
                            handleMoveWindow(e);
                        }
                        break;
                    default:
                        {
                            // Releases capture only when this window holds it, on the first move
                            // after the button goes up.
                            if (!DontCaptureMouseEvents && Mouse.Captured == this)
                                Mouse.Capture(null);
                        }
                        break;
                }
            }
        }

        private void updateCursor(Point pt)
        {
            // Arrow is set first, so a maximized or non-resizable window always shows the arrow.
            Cursor = Cursors.Arrow;
            if (_maximized == false)
            {
                if (Resizable)
                {
                    switch (getCursorPosition(pt))
                    {
                        case CursorResizePosition.None:
                            Cursor = Cursors.Arrow;
                            break;
                        case CursorResizePosition.TopLeft:
                        case CursorResizePosition.BottomRight:
                            Cursor = Cursors.SizeNWSE;
                            break;
                        case CursorResizePosition.TopRight:
                        case CursorResizePosition.BottomLeft:
                            Cursor = Cursors.SizeNESW;
                            break;
                        case CursorResizePosition.Top:
                        case CursorResizePosition.Bottom:
                            Cursor = Cursors.SizeNS;
                            break;
                        case CursorResizePosition.Right:
                        case CursorResizePosition.Left:
                            Cursor = Cursors.SizeWE;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// dif is the screen-pixel offset from the press point; movedOrigin is where the window origin
        /// would be if moved by the same amount.
        /// </summary>
        private void handleResize(Point position, CursorResizePosition pos)
        {
            Vector dif = Point.Subtract(this.PointToScreen(position), mouseDownPoint);
            Point movedOrigin = Point.Add(startWindowPosition, dif);
            // Right and Bottom clamp to the minimum size. Top and Left move the origin by the same
            // offset that shrinks the size, which keeps the opposite edge still.
            switch (pos)
            {
                case CursorResizePosition.Right:
                    {
                        // Example at scale 1.5: startWidth 600 px, dif.X -700 and MinWidth 100
                        // give Max(150, -100) = 150 px, so Width becomes 100.
                        Width = Math.Max(MinWidth * dpiX, startWidth + dif.X) / dpiX;
                    }
                    break;
                case CursorResizePosition.Bottom:
                    {
                        Height = Math.Max(MinHeight * dpiY, startHeight + dif.Y) / dpiY;
                    }
                    break;
                case CursorResizePosition.Top:
                    {
                        // The strict comparison means a drag that would bring the height to or
                        // below the minimum leaves both Top and Height at their last values.
                        if (MinHeight * dpiY < startHeight - dif.Y)
                        {
                            Top = movedOrigin.Y / dpiX;
                            Height = ((startHeight - dif.Y)) / dpiY;
                        }
                    }
                    break;
                case CursorResizePosition.Left:
                    {
                        if (MinWidth * dpiX < startWidth - dif.X)
                        {
                            Left = movedOrigin.X / dpiX;
                            Width = ((startWidth - dif.X)) / dpiY;
                        }
                    }
                    break;
                case CursorResizePosition.BottomRight:
                    {
                        // Corners apply the two edges in turn. Each call recomputes dif and each
                        // edge reads only its own axis, so the vertical call moving Top does not
                        // change the horizontal result.
                        handleResize(position, CursorResizePosition.Bottom);
                        handleResize(position, CursorResizePosition.Right);
                    }
                    break;
                case CursorResizePosition.BottomLeft:
                    {
                        handleResize(position, CursorResizePosition.Bottom);
                        handleResize(position, CursorResizePosition.Left);
                    }
                    break;
                case CursorResizePosition.TopRight:
                    {
                        handleResize(position, CursorResizePosition.Top);
                        handleResize(position, CursorResizePosition.Right);
                    }
                    break;
                case CursorResizePosition.TopLeft:
                    {
                        handleResize(position, CursorResizePosition.Top);
                        handleResize(position, CursorResizePosition.Left);
                    }
                    break;

            }
        }

        private void handleMoveWindow(MouseEventArgs e)
        {
            // Example at scale 1.5: origin (200, 100) px and a mouse offset of (30, -10) px give
            // Left 153.33 and Top 60.
            Vector dif = Point.Subtract(this.PointToScreen(e.GetPosition(this)), mouseDownPoint);
            Point pos = Point.Add(startWindowPosition, dif);
            Left = pos.X / dpiX;
            Top = pos.Y / dpiY;
        }

        /// <summary>
        /// Returns the first screen whose bounds contain the mouse position, falling back to the
        /// primary screen when none does.
        /// </summary>
        private Forms.Screen getScreenForMousePosition()
        {
            Point point = Util.MousePosition;
            foreach (Forms.Screen screen in Forms.Screen.AllScreens)
            {
                if (screen.Bounds.Contains((int)point.X, (int)point.Y))
                    return screen;
            }

            return Forms.Screen.PrimaryScreen;
        }

        public bool Maximized
        {
            set
            {
                // Only a false-to-true change saves the old bounds, and only a true-to-false change
                // restores them; assigning the current state leaves the window as it is.
                if (value == true && _maximized == false)
                {
                    _maximized = true;
                    windowSizeBeforeMaximized = new Size(Width * dpiX, Height * dpiY);
                    windowPositionBeforeMaximized = new Point(Top * dpiX, Left * dpiY);

                    // Uses the working area, which leaves out the taskbar, of the screen the mouse
                    // is on rather than the screen the window is on.
                    Forms.Screen screen = getScreenForMousePosition();
                    Top = screen.WorkingArea.Top / dpiX;
                    Left = screen.WorkingArea.Left / dpiX;
                    Width = screen.WorkingArea.Width / dpiX;
                    Height = screen.WorkingArea.Height / dpiY;

                    // The event is raised on restore as well as on maximize; handlers read
                    // Maximized for the new state.
                    if (WindowMaximized != null)
                        WindowMaximized(this, EventArgs.Empty);
                }
                else if (value == false && _maximized == true)
                {
                    _maximized = false;
                    Top = windowPositionBeforeMaximized.X / dpiX;
                    Left = windowPositionBeforeMaximized.Y / dpiY;
                    Width = windowSizeBeforeMaximized.Width / dpiX;
                    Height = windowSizeBeforeMaximized.Height / dpiY;

                    if (WindowMaximized != null)
                        WindowMaximized(this, EventArgs.Empty);
                }
            }

            get
            {
                return _maximized;
            }
        }

        /// <summary>
        /// Only true has an effect; assigning false does nothing.
        /// </summary>
        public bool Minimized
        {
            get
            {
                return WindowState == WindowState.Minimized;
            }
            set
            {
                if (value == true)
                {
                    WindowState = WindowState.Minimized;
                }
            }
        }
    }
}
