/*
 * Builds a styled service-menu button in one of two modes, chosen by the constructor. One mode is
 * an in-app message button that keeps a message type and an index; the other is a menu button that
 * keeps an AinetMenuID. Each constructor applies its own style from the application resources,
 * puts the menu text in Content and the subtext in ToolTip, and sets the icon if one is given. It
 * then adds the caller's click handler and collapses the subtext when it is empty. ButtonType
 * records which constructor built the button, so the matching id properties are the ones that hold
 * values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Ash_Inet.Ash_Inet2;

namespace PrivacyProtector.controls
{
	public class ServiceMenuButton : Button
	{
		public enum ServiceMenuPageButtonTypeEnum
		{
			AinetMenu = 0,
			InAppMessage
		}

		/// <summary>
		/// Left at its default by the in-app message constructor, so it only holds a real value
		/// when ButtonType is AinetMenu.
		/// </summary>
		private AinetMenuID m_ainetMenuId;

		/// <summary>
		/// Gets or sets the type enum of the button.
		/// </summary>
		[System.ComponentModel.Category("Layout")]
		[System.ComponentModel.Description("Gets or sets the type enum of the button.")]
		public ServiceMenuButton.ServiceMenuPageButtonTypeEnum ButtonType { get; set; }

		/// <summary>
		/// Gets or sets value that determines whether the icon of the button.
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("Gets or sets the icon of the button.")]
		public ImageSource Icon
		{
			get
			{
				return (ImageSource)this.GetValue(IconProperty);
			}
			set
			{
				this.SetValue(IconProperty, value);
			}
		}
		/// <summary>
		/// Registered with a null default. A button built with a null image keeps no icon, because
		/// the constructors skip the assignment.
		/// </summary>
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ServiceMenuButton), new PropertyMetadata(null));


		/// <summary>
		/// Gets or sets value that determines whether the news count of the button.
		/// </summary>
		[System.ComponentModel.Description("Gets or sets the visibility of newsCount.")]
		[System.ComponentModel.Category("Appearance")]
		public Visibility NewsCountVisibility
		{
			get
			{
				return (Visibility)this.GetValue(NewsCountVisibilityProperty);
			}
			set
			{
				this.SetValue(NewsCountVisibilityProperty, value);
			}
		}
		/// <summary>
		/// Defaults to Visible and stays that way until SetNewsCountCollapsed hides it.
		/// </summary>
		public static readonly DependencyProperty NewsCountVisibilityProperty = DependencyProperty.Register("NewsCountVisibility", typeof(Visibility), typeof(ServiceMenuButton), new PropertyMetadata(Visibility.Visible));

		/// <summary>
		/// Gets or sets the visibility of the subtext.
		/// </summary>
		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("Gets or sets the visibility of subtext.")]
		public Visibility SubTextVisibility
		{
			get
			{
				return (Visibility)this.GetValue(SubTextVisibilityProperty);
			}
			set
			{
				this.SetValue(SubTextVisibilityProperty, value);
			}
		}
		public static readonly DependencyProperty SubTextVisibilityProperty = DependencyProperty.Register("SubTextVisibility", typeof(Visibility), typeof(ServiceMenuButton), new PropertyMetadata(Visibility.Visible));

		/// <summary>
		/// -1 means the button is not an in-app message button. The AinetMenu constructor leaves
		/// both of these fields at -1.
		/// </summary>
		private int m_inAppMessageType = -1;
		private int m_indexOfMessage = -1;


		public ServiceMenuButton(int inAppMessageType, int indexOfMessage, string menuText, string subText, ImageSource image, RoutedEventHandler serviceEvent)
		{
			this.Style = (Style)Application.Current.Resources["ServiceMenuButton.Base"];
			// Tooltips are turned off, so the subtext stored in ToolTip below does not pop up as a
			// tooltip.
			ToolTipService.SetIsEnabled(this, false);

			ButtonType = ServiceMenuButton.ServiceMenuPageButtonTypeEnum.InAppMessage;
			m_inAppMessageType = inAppMessageType;
			m_indexOfMessage = indexOfMessage;

			this.Content = menuText;
			this.ToolTip = subText;
			if (image != null)
			{
				Icon = image;
			}
			this.Click += serviceEvent;

			// subText must not be null, because Length is read directly. An empty subtext
			// collapses the subtext; a non-empty one keeps the Visible default.
			if (subText.Length <= 0)
			{
				SubTextVisibility = Visibility.Collapsed;
			}
		}

		public ServiceMenuButton(AinetMenuID ainetId, string menuText, string subText, ImageSource image, RoutedEventHandler serviceEvent)
		{
			this.Style = (Style)Application.Current.Resources["ServiceMenuButton.AinetMenu"];
			ToolTipService.SetIsEnabled(this, false);

			ButtonType = ServiceMenuButton.ServiceMenuPageButtonTypeEnum.AinetMenu;
			m_ainetMenuId = ainetId;

			this.Content = menuText;
			this.ToolTip = subText;
			if (image != null)
			{
				Icon = image;
			}
			this.Click += serviceEvent;

			if (subText.Length <= 0)
			{
				// This is the same rule as in the other constructor: an empty subtext hides the
				// subtext.
				SubTextVisibility = Visibility.Collapsed;
			}
		}


		public AinetMenuID AinetMenuId
		{
			get
			{
				return m_ainetMenuId;
			}
		}

		public int InAppMessageType
		{
			get
			{
				return m_inAppMessageType;
			}
		}

		public int IndexOfMessage
		{
			get
			{
				return m_indexOfMessage;
			}
		}

		public void SetNewsCountCollapsed()
		{
			NewsCountVisibility = Visibility.Collapsed;
		}

	}
}
