/*
 * Opens the tray of the drive reached through the DriveReference WeakReference when the button is
 * clicked. A change callback copies each new DriveReference into a private field, which the click
 * handler reads. A click does nothing when no reference is set, when its target has been
 * collected, or when the target is not a DriveItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.controls
{
	/// <summary>
	/// Interaction logic for EjectButton.xaml
	/// </summary>
	public partial class EjectButton : UserControl
	{
		public EjectButton()
		{
			InitializeComponent();

			this.m_Drive = null;
		}

		#region Event Members

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (this.m_Drive == null)
				return;

			// Target is null once the drive has been collected, and the as cast yields null for
			// non-DriveItem targets; both end the click early.
			DriveItem item = this.m_Drive.Target as DriveItem;

			if (item == null)
				return;

			item.OpenTray();
		}
		#endregion

		void UpdateWeakReference(WeakReference newDrive)
		{
			this.m_Drive = newDrive;
		}

		public static readonly DependencyProperty DriveReferenceProperty = DependencyProperty.Register("DriveReference", typeof(WeakReference), typeof(EjectButton), new FrameworkPropertyMetadata(null, OnDriveReferenceChanged));

		/// <summary>
		/// Gets or sets the Drive Reference for commands.
		/// </summary>
		[Description("Gets or sets the Drive Reference for commands.")]
		[Category("Appearance")]
		public WeakReference DriveReference
		{
			get { return (WeakReference)GetValue(DriveReferenceProperty); }
			set { SetValue(DriveReferenceProperty, value); }
		}

		public static void OnDriveReferenceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _sender = (EjectButton)d;
			// Clearing DriveReference passes null, which makes later clicks do nothing.
			_sender.UpdateWeakReference((WeakReference)e.NewValue);
		}

		private WeakReference m_Drive;
	}
}
