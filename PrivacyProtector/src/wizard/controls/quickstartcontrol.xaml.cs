/*
 * Renders one start-page tile that runs a main command through MainWindow, or shows a lock while a
 * trial blocks that command. Lock state is computed in updateTrialHandling, which runs on Loaded
 * and again whenever IxveNoHelper raises its license-change event. While locked, clicks on the
 * button or the lock rectangle open a buy-now page, each with its own position tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.controls
{
	public partial class QuickStartControl
	{
		public QuickStartControl()
		{
		    InitializeComponent();
			// Binding to itself lets the XAML read QuickStartIcon, Description and MainCommand
			// straight from this control.
			DataContext = this;
			// Starts as none; a caller should set MainCommand before Loaded, since
			// updateTrialHandling reads it then.
			MainCommand = PrivacyProtector.classes.MainCommands.none;
            Loaded             += QuickStartControl_Loaded;
            // A static event, so the handler is removed in the finalizer below.
            IxveNoHelper.OnIxveNoLicenseChange += IxveNoHelper_OnIxveNoLicenseChange;
		}

        ~QuickStartControl()
        {
            IxveNoHelper.OnIxveNoLicenseChange -= IxveNoHelper_OnIxveNoLicenseChange;
        }
        private void IxveNoHelper_OnIxveNoLicenseChange()
        {
            updateTrialHandling();
        }

        private void QuickStartControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateTrialHandling();
        }

        private void updateTrialHandling()
        {
            // Locked: show the overlay, disable the grid and blur it; otherwise undo all three.
            if (MainWindow.Instance.IsControlDisabledAfterTrial(MainCommand))
            {
                LockItemGrid.Visibility = Visibility.Visible;
                ItemGrid.IsEnabled = false;
                ItemGrid.Effect = new BlurEffect();
            }
            else
            {
                LockItemGrid.Visibility = Visibility.Collapsed;
                ItemGrid.IsEnabled = true;
                ItemGrid.Effect = null;
            }
        }
		/// <summary>
		/// Plain properties with no change notification, so bindings only see values present when
		/// they are read.
		/// </summary>
		public ImageSource QuickStartIcon { get; set; }

	    public PrivacyProtector.classes.MainCommands MainCommand { get; set; }

		public object Description
		{
			get { return GetValue(DescriptionProperty); }
			set { SetValue(DescriptionProperty, value); }
		}

		public static readonly DependencyProperty DescriptionProperty =
			DependencyProperty.Register("Description", typeof(object), typeof(QuickStartControl), new PropertyMetadata(null));

		private void Button_Click(object sender, RoutedEventArgs e)
		{
            // Re-checks the lock at click time instead of relying on the disabled grid.
            if (!MainWindow.Instance.IsControlDisabledAfterTrial(MainCommand))
            {
                MainWindow.Instance.HandleMainCommand(MainCommand);
            }
            else
            {
                IxveNoHelper.ExecuteIxveNoMenuIdBuyNow("x-pos=buynow_start_page_button_lock_trial_finished");
            }
		}

        private void LockRectangleClick(object sender, MouseButtonEventArgs e)
        {
            IxveNoHelper.ExecuteIxveNoMenuIdBuyNow("x-pos=buynow_side_bar_lock_trial_finished");
        }
	}
}
