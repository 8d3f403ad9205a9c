/*
 * Image-backed button. Three image elements (normal, hover, click) and a text label are driven by
 * dependency properties, whose change callbacks copy the new values into the XAML elements.
 * Changes to content, font size, text border or normal image re-measure the text as needed and
 * then call HandleUpdateSize. HandleUpdateSize grows the control to fit either the normal image or
 * the padded text, whichever is larger. Mouse handlers play storyboards from the control's
 * resources only while the control is enabled, and play the press storyboards only when a click
 * image is set. Click is raised on mouse down, and text-measuring failures are logged.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace Common{
  public partial class ImageButtonEx{
    /// <summary>
    /// The class logger; MeasureText writes any exception it catches here.
    /// </summary>
    static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    #region Dependency properties
    /// <summary>
    /// Defaults to black. OnTextColorChanged rebuilds the label's foreground brush from this value.
    /// </summary>
    public static readonly DependencyProperty TextColorProperty =
      DependencyProperty.Register(
        "TextColor", typeof(Color), typeof(ImageButtonEx),
        new PropertyMetadata(Color.FromRgb(0, 0, 0), OnTextColorChanged));

    /// <summary>
    /// Forwarded to the label. Its ToString text is measured to size the button, and an empty
    /// string hides the label.
    /// </summary>
    public static readonly DependencyProperty ContentProperty =
      DependencyProperty.Register(
        "Content", typeof(object), typeof(ImageButtonEx),
        new PropertyMetadata(null, OnContentChanged));

    /// <summary>
    /// The only image whose pixel size counts toward the button's size; the hover and click images
    /// are not measured.
    /// </summary>
    public static readonly DependencyProperty NormalImageSourceProperty =
      DependencyProperty.Register(
        "NormalImageSource", typeof(BitmapSource), typeof(ImageButtonEx),
        new PropertyMetadata(null, OnNormalImageSourceChanged));

    public static readonly DependencyProperty HoverImageSourceProperty =
      DependencyProperty.Register(
        "HoverImageSource", typeof(BitmapSource), typeof(ImageButtonEx),
        new PropertyMetadata(null, OnHoverImageSourceChanged));

    /// <summary>
    /// Besides supplying the pressed image, a non-null value turns on the MouseDown and MouseUp
    /// storyboards.
    /// </summary>
    public static readonly DependencyProperty ClickImageSourceProperty =
      DependencyProperty.Register(
        "ClickImageSource", typeof(BitmapSource), typeof(ImageButtonEx),
        new PropertyMetadata(null, OnClickImageSourceChanged));

    /// <summary>
    /// Padding around the text, 5 on every side by default. The same thickness is passed to each
    /// image element as ScaleSizes.
    /// </summary>
    public static readonly DependencyProperty TextBorderProperty =
      DependencyProperty.Register(
        "TextBorder", typeof(Thickness), typeof(ImageButtonEx),
        new PropertyMetadata(new Thickness(5), OnTextBorderChanged));

    /// <summary>
    /// Defaults to 12; each change is copied to the label and then the text is re-measured.
    /// </summary>
    public static readonly DependencyProperty FontSizeProperty =
      DependencyProperty.Register(
        "FontSize", typeof(double), typeof(ImageButtonEx),
        new PropertyMetadata(12.0, OnFontSizeChanged));

    /// <summary>
    /// Natural size of the normal image, or zero when none is set; HandleUpdateSize uses it as the
    /// minimum size.
    /// </summary>
    Size m_sImageSourceSize;
    /// <summary>
    /// Measured text size, with 10 added to the width; written only by MeasureText.
    /// </summary>
    Size m_sTextSize;

    public BitmapSource ClickImageSource{
      get{
        return (BitmapSource)GetValue(ClickImageSourceProperty);
      }
      set{
        SetValue(ClickImageSourceProperty, value);
      }
    }

    public BitmapSource NormalImageSource{
      get{
        return (BitmapSource)GetValue(NormalImageSourceProperty);
      }
      set{
        SetValue(NormalImageSourceProperty, value);
      }
    }

    public BitmapSource HoverImageSource{
      get{
        return (BitmapSource)GetValue(HoverImageSourceProperty);
      }
      set{
        SetValue(HoverImageSourceProperty, value);
      }
    }

    public Color TextColor{
      get{
        return (Color)GetValue(TextColorProperty);
      }
      set{
        SetValue(TextColorProperty, value);
      }
    }

    public Object Content{
      get{
        return GetValue(ContentProperty);
      }
      set{
        SetValue(ContentProperty, value);
      }
    }

    public Thickness TextBorder {
      get {
        return (Thickness)GetValue(TextBorderProperty);
      }
      set {
        SetValue(TextBorderProperty, value);
      }
    }

    /// <summary>
    /// The width and height are each the larger of the image size and the text size plus the
    /// border. Example: a 80x30 image, 50x16 text and border 5 give Width max(80, 60) = 80 and
    /// Height max(30, 26) = 30. With text 100 wide, Width becomes 110.
    /// </summary>
    static void HandleUpdateSize(ImageButtonEx button) {
      if (button.NormalImage != null) {
        button.NormalImage.ScaleSizes = button.TextBorder;
      }

      if (button.HoverImage != null) {
        button.HoverImage.ScaleSizes = button.TextBorder;
      }

      if (button.ClickImage != null) {
        button.ClickImage.ScaleSizes = button.TextBorder;
      }
      button.Width = Math.Max(button.m_sImageSourceSize.Width, button.m_sTextSize.Width + button.TextBorder.Left + button.TextBorder.Right);
      button.Height = Math.Max(button.m_sImageSourceSize.Height, button.m_sTextSize.Height + button.TextBorder.Top + button.TextBorder.Bottom);
    }

    public static void OnTextBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      ImageButtonEx button = (ImageButtonEx)d;

      HandleUpdateSize(button);
    }

    public static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){
      ImageButtonEx button = (ImageButtonEx)d;
      // The label's font size is set before measuring, because MeasureText builds its text from
      // Label.FontSize.
      button.Label.FontSize = (double)e.NewValue;
      MeasureText(button);
      HandleUpdateSize(button);
    }

    /// <summary>
    /// Builds a typeface from the label's font, with Arial as the fallback family, and measures
    /// Content.ToString() at the label's size. Null content measures as 0x0. If ToString returns
    /// null, the previous size is kept.
    /// </summary>
    public static void MeasureText(ImageButtonEx button) {
      try {
        Typeface typeface =  new Typeface(
            button.Label.FontFamily,
            button.Label.FontStyle,
            button.Label.FontWeight,
            button.Label.FontStretch,
            new FontFamily("Arial")
        );

        if (button.Content != null) {
          String sContent = button.Content.ToString();
          if(sContent != null)
          {
          FormattedText ftext = new FormattedText(
            sContent,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            typeface,
            button.Label.FontSize,
            new SolidColorBrush(button.TextColor));

            // The width includes trailing spaces plus a fixed 10. Example: text that measures 42.5
            // wide and 15.96 high is stored as 52.5 x 15.96.
            button.m_sTextSize = new Size(ftext.WidthIncludingTrailingWhitespace + 10, ftext.Height);
          }
        }else {
          button.m_sTextSize = new Size(0, 0);
        }
      }
      catch (System.Exception e){
        // If measuring throws, a fixed 100x25 text size is used, so the button still gets a usable
        // size.
        button.m_sTextSize = new Size(100, 25);
        log.Exception(e);
      }
    }

    public static void OnTextColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){
      ImageButtonEx button = (ImageButtonEx)d;
      // The callback reads the property rather than e.NewValue; by this time both hold the new
      // color.
      button.Label.Foreground = new SolidColorBrush(button.TextColor);
    }

    public static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){
      ImageButtonEx button = (ImageButtonEx)d;
      Object newContent = e.NewValue;
      button.Label.Content = newContent;
      if (newContent != null) {
        String sText = newContent.ToString();
        // An empty string makes the label invisible but leaves it in place. Null content leaves
        // the opacity as it was.
        button.Label.Opacity = (sText != null && sText.Length > 0) ? 1 : 0;
      }
      // The text must be measured before resizing, because HandleUpdateSize reads m_sTextSize.
      MeasureText(button);
      HandleUpdateSize(button);		
    }

    public static void OnNormalImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){
      ImageButtonEx button = (ImageButtonEx)d;
      BitmapSource newImageSource = (BitmapSource)e.NewValue;
      button.NormalImage.ImageSource = newImageSource;

      // Clearing the normal image sets its size back to zero, as in the constructor.
      button.m_sImageSourceSize = (newImageSource == null) ? new Size(0, 0) : new Size(newImageSource.Width, newImageSource.Height);
      
      HandleUpdateSize(button);
    }

    public static void OnClickImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){
      ImageButtonEx button = (ImageButtonEx)d;
      BitmapSource newImageSource = (BitmapSource)e.NewValue;
      // The click image only changes what is shown; it never changes the button's size.
      button.ClickImage.ImageSource = newImageSource;
    }

    public static void OnHoverImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){
      ImageButtonEx button = (ImageButtonEx)d;
      BitmapSource newImageSource = (BitmapSource)e.NewValue;
      button.HoverImage.ImageSource = newImageSource;
    }

    #endregion
  
    #region Constructors
    public ImageButtonEx(){
      InitializeComponent();

      // Starts with no image size, so until a normal image is set, the text alone decides the
      // button's size.
      m_sImageSourceSize = new Size(0, 0);
    }
    #endregion

    #region Events
    /// <summary>
    /// Raised on mouse down, not on release, and only while the control is enabled.
    /// </summary>
    public event EventHandler Click;
    #endregion

    #region EventHandler
    private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e){
      if (!IsEnabled)
        return;
      BeginStoryboard((Storyboard)this.Resources["MouseEnterStoryboard"]);
    }
    
    private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e){
      if (!IsEnabled)
        return;
      BeginStoryboard((Storyboard)this.Resources["MouseLeaveStoryboard"]);
      // Also plays the release storyboard, so a button pressed and then left by the pointer does
      // not stay in its pressed look.
      if (ClickImageSource != null) {
        BeginStoryboard((Storyboard)this.Resources["MouseUpStoryboard"]);
      }
    }
    
    private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e){
      if (!IsEnabled)
        return;
      if (ClickImageSource != null) {
        BeginStoryboard((Storyboard)this.Resources["MouseDownStoryboard"]);
      }

      // Click fires on press. Marking the event handled stops the mouse-down event from bubbling
      // to parent elements.
      if (Click!=null)
        Click(this, EventArgs.Empty);

      e.Handled = true;
    }

    private void UserControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e){
      if (!IsEnabled)
        return;
      if (ClickImageSource != null) {
        BeginStoryboard((Storyboard)this.Resources["MouseUpStoryboard"]);
      }
      // Release only restores the look; Click has already fired on mouse down.
      e.Handled = true;
    }
    #endregion
  }
}
