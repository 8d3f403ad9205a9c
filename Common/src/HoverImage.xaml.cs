/*
 * Image control that shows a normal image and a hovered image. Two dependency properties copy
 * their values into the XAML elements NormalImage and HoveredImage. Setting the normal image also
 * sizes the control to that image. Mouse enter and leave start the storyboards keyed
 * MouseEnterStoryboard and MouseLeaveStoryboard from the control's resources. Those storyboards
 * are presumably what switch between the two images.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Common{
  public partial class HoverImage{
    #region Dependency properties

    public static readonly DependencyProperty NormalImageSourceProperty =
      DependencyProperty.Register(
        "NormalImageSource", typeof(ImageSource), typeof(HoverImage),
        new PropertyMetadata(null, OnNormalImageSourceChanged));

    public ImageSource NormalImageSource{
      get{
        return (ImageSource)GetValue(NormalImageSourceProperty);
      }
      set{
        SetValue(NormalImageSourceProperty, value);
      }
    }

    /// <summary>
    /// The normal image sets the control's size. ImageSource Width and Height are in
    /// device-independent units, so a 32x32 image at 96 dpi makes the control 32x32.
    /// </summary>
    public static void OnNormalImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){
      HoverImage button = (HoverImage)d;
      ImageSource newImageSource = (ImageSource)e.NewValue;
      button.NormalImage.Source = newImageSource;
      button.Width = newImageSource.Width;
      button.Height = newImageSource.Height;
    }

    public static readonly DependencyProperty HoveredImageSourceProperty =
      DependencyProperty.Register(
        "HoveredImageSource", typeof(ImageSource), typeof(HoverImage),
        new PropertyMetadata(null, OnHoveredImageSourceChanged));

    public ImageSource HoveredImageSource{
      get{
        return (ImageSource)GetValue(HoveredImageSourceProperty);
      }
      set{
        SetValue(HoveredImageSourceProperty, value);
      }
    }

    /// <summary>
    /// Only the element's source changes here, so the control's size still follows the normal image
    /// even when the hovered image has a different size.
    /// </summary>
    public static void OnHoveredImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){
      HoverImage button = (HoverImage)d;
      ImageSource newImageSource = (ImageSource)e.NewValue;
      button.HoveredImage.Source = newImageSource;
    }

    #endregion
  
    #region Constructors
    public HoverImage(){
      InitializeComponent();
    }
    #endregion

    #region EventHandler
    private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e){
      // A disabled control keeps its current look, because neither storyboard is started.
      if (!IsEnabled)
        return;
      BeginStoryboard((Storyboard)this.Resources["MouseEnterStoryboard"]);
    }
    
    private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e){
      if (!IsEnabled)
        return;
      BeginStoryboard((Storyboard)this.Resources["MouseLeaveStoryboard"]);
    }
    #endregion
  }
}
