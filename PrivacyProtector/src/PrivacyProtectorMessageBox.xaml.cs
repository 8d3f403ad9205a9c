/*
 * A modal message dialog whose caption, message, icon, buttons and optional checkbox are set
 * through properties that raise PropertyChanged for bindings against the window itself. A caller
 * fills in these properties, then calls ShowDialog with a parent window. A click handler stores
 * the chosen button, parsed from the clicked button's Tag, and sets DialogResult. Afterwards
 * ButtonClicked and CheckBoxIsChecked tell the caller what was chosen. OpenFolderUri must be set
 * before Buttons, because the open-folder button's visibility is decided only when the button list
 * is applied.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Common;

using Ash_Lang2;
using Peru;

namespace PrivacyProtector
{
	/// <summary>
	/// Interaction logic for PrivacyProtectorMessageBox.xaml
	/// </summary>
	public partial class PrivacyProtectorMessageBox : ChromelessWindow, INotifyPropertyChanged
	{
		public PrivacyProtectorMessageBox()
		{
			this.InitializeComponent();
			Init();
			this.Resizable = false;
			TopMovableArea = 20;
			// Bindings in the markup resolve against this window's own properties, which is why
			// each setter below raises PropertyChanged.
			this.DataContext = this;
			this.ContentRendered += new EventHandler(PrivacyProtectorMessageBox_ContentRendered);
		}


		/// <summary>
		/// Centers on the parent before showing, then returns whatever the base modal display
		/// returns.
		/// </summary>
		public bool ShowDialog(Window parent)
		{
			this.CenterOnParent(parent);
			return base.ShowModal(parent);
		}

		#region buttons

		/// <summary>
		/// Button Tags in the markup are parsed as integers and cast to this enum, so each value's
		/// position matters: Ok is 0, Yes is 5, Continue is 7, and OpenFolder is pinned to 11.
		/// </summary>
		public enum MessageBoxButton
		{
			Ok,
			Cancel,
			Retry,
			Abort,
			Ignore,
			Yes,
			No,
			Continue,
			OpenFolder = 11,
		}

        public enum MessageBoxIcon
        {
            Error,
            Question,
            Warning,
            Information,
        };

		/// <summary>
		/// Stays Cancel unless a button click handler overwrites it, so a dialog that ends without
		/// one of those clicks reports Cancel.
		/// </summary>
		private MessageBoxButton m_buttonClicked = MessageBoxButton.Cancel;

		/// <summary>
		/// The used button. This is available after the button click event was raised.
		/// </summary>
		public MessageBoxButton ButtonClicked
		{
			get { return m_buttonClicked; }
		}

		/// <summary>
		/// The displayed buttons.
		/// </summary>
		public List<MessageBoxButton> Buttons
		{
			// Write-only: the list is not stored, only used to show or collapse the buttons; an
			// empty list collapses every standard button.
			set
			{
				this.initializeButtons(value);
			}
		}

		private object m_checkboxContent = null;

		/// <summary>
		/// Get/Set the checkbox content. Setting to null will hide the checkbox.
		/// </summary>
		public object CheckBoxContent
		{
			get { return m_checkboxContent; }
			set
			{
				// Hidden keeps the checkbox's layout space, unlike the Collapsed state used for
				// unused buttons.
				if (value != null)
				{
					this.Checkbox.Visibility = Visibility.Visible;
				}
				else
				{
					this.Checkbox.Visibility = Visibility.Hidden;
				}

				m_checkboxContent = value;
				this.OnPropertyChanged("CheckBoxContent");
			}
		}

		private bool m_bIsCheckBoxChecked = false;

		/// <summary>
		/// is the Checkbox checked or not
		/// </summary>
		public bool CheckBoxIsChecked
		{
			get { return m_bIsCheckBoxChecked; }
			set
			{
				m_bIsCheckBoxChecked = value;
				this.OnPropertyChanged("CheckBoxIsChecked");
			}
		}

		private string m_Caption;
		public string Caption
		{
			get
			{
				return m_Caption;
			}
			set
			{
				m_Caption = value;
				OnPropertyChanged("Caption");
			}
		}

		private string m_Message;
		public string Message
		{
			get
			{
				return m_Message;
			}
			set
			{
				m_Message = value;
				OnPropertyChanged("Message");
			}
		}


        private Peru.Uri m_OpenFolderUri = null;
        public Peru.Uri OpenFolderUri
        {
            get
            {
                return m_OpenFolderUri;
            }
            set
            {
                m_OpenFolderUri = value;
                OnPropertyChanged("OpenFolderUri");
            }
        }


		public MessageBoxIcon Icon
		{
			// Write-only; the name picked here selects the resource file, e.g. Warning loads
			// Resources/icon_message_exclamation.png on a black background, while Error gets a red
			// background.
			set
			{
				string iconName = string.Empty;
				Brush iconBackground = null;

				switch (value)
				{
					case MessageBoxIcon.Error:
						iconName = "error";
						iconBackground = new SolidColorBrush(Colors.Red);
						break;
					case MessageBoxIcon.Question:
						iconBackground = new SolidColorBrush(Colors.Black);
						iconName = "question";
						break;
					case MessageBoxIcon.Warning:
						iconBackground = new SolidColorBrush(Colors.Black);
						iconName = "exclamation";
						break;
					case MessageBoxIcon.Information:
						iconBackground = new SolidColorBrush(Colors.Black);
						iconName = "information";
						break;
				}

				// Only reached for a value outside the four named icons; the image is cleared and
				// the background brush is left as it was.
				if (string.IsNullOrEmpty(iconName))
				{
					this.IconSource = null;
					return;
				}

				BitmapImage bitmapSourceIcon = new BitmapImage();
				bitmapSourceIcon.BeginInit();
				// The pack URI names the assembly by its full name, so the image is loaded from
				// this assembly's own resources.
				var fullName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
				bitmapSourceIcon.UriSource = new System.Uri(@"pack://application:,,,/" + fullName + ";component/Resources/icon_message_" + iconName + ".png");

				bitmapSourceIcon.EndInit();

				// A frozen bitmap becomes read-only and can be used from other threads without
				// change tracking.
				if (bitmapSourceIcon.CanFreeze)
				{
					bitmapSourceIcon.Freeze();
				}
				this.IconSource = bitmapSourceIcon;
				this.IconBackgroundColor = iconBackground;
			}
		}

		private Brush m_IconBackgroundColor;
		public Brush IconBackgroundColor
		{
			get { return m_IconBackgroundColor; }
			set
			{
				m_IconBackgroundColor = value;
				OnPropertyChanged("IconBackgroundColor");
			}
		}

		private BitmapSource m_IconSource = null;
		public BitmapSource IconSource
		{
			get
			{
				return m_IconSource;
			}
			set
			{
				m_IconSource = value;
				OnPropertyChanged("IconSource");
			}
		}

		#endregion buttons

		#region Methods
		private void initializeButtons(List<MessageBoxButton> buttons)
		{
			this.YesButton.Visibility = buttons.Contains(MessageBoxButton.Yes) ? Visibility.Visible : Visibility.Collapsed;
			this.OkButton.Visibility = buttons.Contains(MessageBoxButton.Ok) ? Visibility.Visible : Visibility.Collapsed;
			this.RetryButton.Visibility = buttons.Contains(MessageBoxButton.Retry) ? Visibility.Visible : Visibility.Collapsed;
			this.ContinueButton.Visibility = buttons.Contains(MessageBoxButton.Continue) ? Visibility.Visible : Visibility.Collapsed;
			this.IgnoreButton.Visibility = buttons.Contains(MessageBoxButton.Ignore) ? Visibility.Visible : Visibility.Collapsed;
			this.NoButton.Visibility = buttons.Contains(MessageBoxButton.No) ? Visibility.Visible : Visibility.Collapsed;
			this.CancelButton.Visibility = buttons.Contains(MessageBoxButton.Cancel) ? Visibility.Visible : Visibility.Collapsed;
			this.AbortButton.Visibility = buttons.Contains(MessageBoxButton.Abort) ? Visibility.Visible : Visibility.Collapsed;

			// Depends on OpenFolderUri at the moment Buttons is assigned, not on whether the list
			// contains OpenFolder.
			this.OpenFolderButton.Visibility = this.OpenFolderUri != null ? Visibility.Visible : Visibility.Collapsed;
		}

		private void abortClick(object sender, RoutedEventArgs e)
		{
			// Unlike the other handlers it leaves ButtonClicked untouched, so the stored button
			// stays Cancel unless set earlier.
			this.DialogResult = false;
		}

		#endregion Methods


		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// This will raise the Property Changed Event, so all binding which use this property will update
		/// </summary>
		/// <param name="propertyName">The Property which was changed</param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Null when no handler is subscribed, so the event is raised only if something
			// listens.
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void buttonClick(object sender, RoutedEventArgs e)
		{
			Button btn = (Button)sender;
			// The Tag is expected to be a string holding the enum's integer value; e.g. Tag "6"
			// records No. A non-numeric Tag throws here before DialogResult is set.
			this.m_buttonClicked = (MessageBoxButton)int.Parse((string)btn.Tag);
			this.DialogResult = true;
		}

        private void openFolderbuttonClick(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
			// The open-folder button's Tag is 11, MessageBoxButton.OpenFolder.
			this.m_buttonClicked = (MessageBoxButton)int.Parse((string)btn.Tag);
            if (this.m_OpenFolderUri != null)
            {
                // Opening the folder goes through the main window's shared instance; DialogResult
                // is still set to true even when no URI was given.
                MainWindow.Instance.OpenFolder(this.m_OpenFolderUri);
            }
			this.DialogResult = true;
        }
		// --------------------------------------------------------------
		#endregion Events

		void PrivacyProtectorMessageBox_ContentRendered(object sender, EventArgs e)
		{
		}

	}
}
