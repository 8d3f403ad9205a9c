/*
 * A single side-menu entry with normal and active icons chosen from its MainCommand, a label, a
 * notification badge and hover or active animations. A click activates the entry once and sends
 * its command to MainWindow.HandleMainCommand. Further clicks do nothing until the parent menu
 * calls CheckRelease with a different command. When MainWindow reports the command as locked after
 * the trial, the entry is blurred, disabled, shows a lock overlay and sends clicks to the buy-now
 * page. Loaded and license-change events check this again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace PrivacyProtector
{
  /// <summary>
  /// Interaction logic for toolMenuItem.xaml
  /// </summary>
  public partial class toolMenuItem : UserControl
  {
    /// <summary>
    /// InitIcon runs here with the field's current command; setting MainCommand later runs it again
    /// with the real one.
    /// </summary>
    public toolMenuItem()
    {
      InitializeComponent();
      DataContext = this;
      MouseDown += new MouseButtonEventHandler(userControl_MouseDown);
      IsActive = false;
      // The badge property defaults to Visible, so it is collapsed explicitly for a new entry.
      NewsCountVisibility = System.Windows.Visibility.Collapsed;
      NotificationCount = 0;
      InitIcon();

      Loaded += new RoutedEventHandler(toolMenuItem_Loaded);

      wizard.classes.IxveNoHelper.OnIxveNoLicenseChange += IxveNoHelper_OnIxveNoLicenseChange;
    }

    void IxveNoHelper_OnIxveNoLicenseChange()
    {
      updateTrialHandling();
    }

    /// <summary>
    /// Removes the license handler when the entry is collected; removing it has no effect if it was
    /// never added.
    /// </summary>
    ~toolMenuItem()
    {
      wizard.classes.IxveNoHelper.OnIxveNoLicenseChange -= IxveNoHelper_OnIxveNoLicenseChange;
    }

    void toolMenuItem_Loaded(object sender, RoutedEventArgs e)
    {
      updateTrialHandling();
    }

    /// <summary>
    /// The overlay, blur and disabled grid always change together, so the locked state is either
    /// fully on or fully off.
    /// </summary>
    private void updateTrialHandling()
    {
      if (isControlDisabledAfterTrial())
      {
        LockItemGrid.Visibility = Visibility.Visible;
        ItemGrid.Effect = new System.Windows.Media.Effects.BlurEffect();
        ItemGrid.IsEnabled = false;
      }
      else
      {
        LockItemGrid.Visibility = Visibility.Collapsed;
        ItemGrid.Effect = null;
        ItemGrid.IsEnabled = true;
      }
    }

    /// <summary>
    /// This constructor sets no DataContext, subscribes to no Loaded or license events and leaves
    /// the badge at its default; clicks are handled only when bEnableEvents is true.
    /// </summary>
    public toolMenuItem(bool bEnableEvents)
    {
      InitializeComponent();
      IsActive = false;
      if (bEnableEvents)
      {
        MouseDown += new MouseButtonEventHandler(userControl_MouseDown);
      }
      InitIcon();
    }

    private classes.MainCommands m_MainCommand;

    /// <summary>
    /// Changing the command reloads both icons and rebinds IsEnabled to that command's binding.
    /// </summary>
    public classes.MainCommands MainCommand
    {
      get
      {
        return m_MainCommand;
      }
      set
      {
        m_MainCommand = value;
        InitIcon();
      }
    }

    /// <summary>
    /// The change callback copies the text into the label, so values set by binding or style, which
    /// bypass the CLR setter, also reach it.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(toolMenuItem), new PropertyMetadata(null, OnTextPropertyChanged));

    public static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((toolMenuItem)d).label.Text = (string)e.NewValue;
    }

    public string Text
    {
      get
      {
        return (string)GetValue(TextProperty);
      }

      set
      {
        SetValue(TextProperty, value);
      }
    }

    public static readonly DependencyProperty NewsCountVisibilityProperty = DependencyProperty.Register("NewsCountVisibility", typeof(Visibility), typeof(toolMenuItem), new PropertyMetadata(Visibility.Visible, null));
    /// <summary>
    /// Neither property has a callback, so the clamping and badge switching in the
    /// NotificationCount setter apply only when the CLR property is set.
    /// </summary>
    public static readonly DependencyProperty NotificationCountProperty = DependencyProperty.Register("NotificationCount", typeof(int), typeof(toolMenuItem), new PropertyMetadata(0, null));

    public Visibility NewsCountVisibility
    {
      get
      {
        return (Visibility)GetValue(NewsCountVisibilityProperty);
      }
      set
      {
        SetValue(NewsCountVisibilityProperty, value);
      }
    }

    public int NotificationCount
    {
      get
      {
        return (int)GetValue(NotificationCountProperty);
      }
      set
      {
        // Negative counts become zero; for example, decrementing from 0 gives -1, which is stored
        // as 0 with the badge collapsed.
        value = (value < 0) ? 0 : value;

        // Visibility is written only when it differs, so repeated counts do not reset the
        // property.
        if (value == 0)
        {
          if (NewsCountVisibility != Visibility.Collapsed)
          {
            NewsCountVisibility = Visibility.Collapsed;
          }                  
        }
        else
        {
          if (NewsCountVisibility != Visibility.Visible)
          {
            NewsCountVisibility = Visibility.Visible;
          }
        }
        SetValue(NotificationCountProperty, value);
      }
    }

    private void InitIcon()
    {
      if (m_MainCommand != classes.MainCommands.none)
      {
          // For example, MainCommands.menu_startpage gives "menu_startpage_active.png" and
          // "menu_startpage_normal.png", each turned into a DPI-dependent resource URI.
          string sURI = PrivacyProtector.classes.utils.common.getResourceUriDpiDependent(MainCommand.ToString() + "_active.png");
          iconactive.Source = new BitmapImage(new Uri(sURI, UriKind.Relative));
          
          sURI = PrivacyProtector.classes.utils.common.getResourceUriDpiDependent(MainCommand.ToString() + "_normal.png");
          iconnormal.Source = new BitmapImage(new Uri(sURI, UriKind.Relative));

          if (!DesignerProperties.GetIsInDesignMode(this))
          {
              // Skipped in design mode, where MainWindow.Instance is not consulted.
              SetBinding(UIElement.IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(m_MainCommand));
          }
      }
      else
      {
          iconnormal.Source = null;
          iconactive.Source = null;
      }
    }

    /// <summary>
    /// Marks the entry as selected; the storyboards give the visual state, and this flag decides
    /// which of them may run.
    /// </summary>
    private bool IsActive
    {
      get;
      set;
    }

    public void CheckRelease(classes.MainCommands lockedCommand)
    {
      if (!IsActive)
        // we do not need to release our item (it is not active)
        return;

      if (m_MainCommand == lockedCommand)
        // we do not need to release our item here
        return;

      // release our item
      IsActive = false;

      // Uses the same leave animation as an ordinary mouse-out to return the entry to its inactive
      // look.
      BeginStoryboard((Storyboard)Resources["MouseLeaveStoryboardInActive"]);
    }

    /// <summary>
    /// A trial-locked entry opens the buy-now page. Otherwise only the first click after a release
    /// plays the activation animation and sends the command, so repeated clicks do not send it
    /// again.
    /// </summary>
    void userControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (isControlDisabledAfterTrial())
      {
        wizard.classes.IxveNoHelper.ExecuteIxveNoMenuIdBuyNow("x-pos=buynow_side_bar_lock_trial_finished");
      }
      else
      {
        bool wasActive = IsActive;
        IsActive = true;

        if (!wasActive)
        {
          BeginStoryboard((Storyboard)Resources["StoryboardHoverToActive"]);

          MainWindow.Instance.HandleMainCommand(m_MainCommand);
        }
      }
    }

    bool isControlDisabledAfterTrial()
    {
      return MainWindow.Instance.IsControlDisabledAfterTrial(MainCommand);
    }

    /// <summary>
    /// The hover animation plays only for an enabled, inactive entry that is not trial-locked.
    /// </summary>
    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
      if (!IsEnabled)
        return;

      if (IsActive)
        return;

      if (isControlDisabledAfterTrial())
        return;

      BeginStoryboard((Storyboard)Resources["MouseEnterStoryboardInActive"]);
    }

    /// <summary>
    /// Unlike mouse-enter, this does not check IsEnabled or the trial lock, so any inactive entry
    /// plays the leave animation.
    /// </summary>
    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
      if (IsActive)
        return;
      
      BeginStoryboard((Storyboard)Resources["MouseLeaveStoryboardInActive"]);
    }


  }
}
