/*
 * Shows a password strength level as a localized label and four bar brushes, all computed on each
 * read from one stored level. SetStrength stores the level and raises PropertyChanged for every
 * derived property, so bound targets re-read them. Each getter builds a new brush per read. Best
 * colors all four bars green, Good colors the first three green, Medium colors the first two
 * orange, and any other level colors only the first bar red. Bars that are not colored are white.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace PrivacyProtector
{
	public partial class PasswordStrengthControl : UserControl, INotifyPropertyChanged
	{

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged; 
		
		#endregion

		/// <summary>
		/// The only state the derived properties read; it starts at StrengthWeak and afterwards
		/// changes only through SetStrength.
		/// </summary>
		private PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength m_Strength;

		public PasswordStrengthControl()
		{
			this.InitializeComponent();

			this.DataContext = this;

			m_Strength = PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthWeak;
			// Repeating the assignment through SetStrength also raises the change notifications,
			// so the weak state is announced once the data context is set.
			SetStrength(PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthWeak);
		}

		/// <summary>
		/// The notification names must match the property names exactly; a misspelt name leaves its
		/// bound target showing the previous level.
		/// </summary>
		public void SetStrength(PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength strength)
		{
			m_Strength = strength;
			notifyPropertyChanged("StrengthText");
			notifyPropertyChanged("Rect1Color");
		    notifyPropertyChanged("Rect2Color");
		    notifyPropertyChanged("Rect3Color");
		    notifyPropertyChanged("Rect4Color");
		    notifyPropertyChanged("LabelForeGround");
		}

		public string StrengthText
		{
			get
			{
				// Weak and any enum value not listed fall to the default case and show the weak
				// text.
				switch (m_Strength)
				{
					case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthBest:
							return Ash_Lang2.Interop.Lang._("PrivacyProtector.Password.Strength.Best", "Best");
					case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthGood:
						return Ash_Lang2.Interop.Lang._("PrivacyProtector.Password.Strength.Good", "Good");
					case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthMedium:
						return Ash_Lang2.Interop.Lang._("PrivacyProtector.Password.Strength.Medium", "Medium");
					default:
						return Ash_Lang2.Interop.Lang._("PrivacyProtector.Password.Strength.Weak", "Weak");
				}
			}
		}


		public Brush LabelForeGround
		{
			get
			{
				// Uses the same colors as Rect1Color: green (0,180,0) for Best and Good, orange
				// (232,140,0) for Medium and red (238,56,56) otherwise.
				switch (m_Strength)
				{
					case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthBest:
						return new SolidColorBrush(Color.FromRgb(0, 180, 0));
					case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthGood:
						return new SolidColorBrush(Color.FromRgb(0, 180, 0));
					case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthMedium:
						return new SolidColorBrush(Color.FromRgb(232, 140, 0));
					default:
						return new SolidColorBrush(Color.FromRgb(238, 56, 56));
				}
			}
		}

		public Brush Rect1Color
		{
			get
			{
				// The first bar is colored at every level, so even the weakest password shows one
				// red bar.
				switch (m_Strength)
				{
					case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthBest:
						return new SolidColorBrush(Color.FromRgb(0, 180, 0));
					case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthGood:
						return new SolidColorBrush(Color.FromRgb(0, 180, 0));
					case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthMedium:
						return new SolidColorBrush(Color.FromRgb(232, 140, 0));
					default:
						return new SolidColorBrush(Color.FromRgb(238, 56, 56));
				}
			}
		}

        public Brush Rect2Color
        {
            get
            {
                // The second bar lights for Medium and above; at the weak level it is white rather
                // than red.
                switch (m_Strength)
                {
                    case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthBest:
                        return new SolidColorBrush(Color.FromRgb(0, 180, 0));
                    case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthGood:
                        return new SolidColorBrush(Color.FromRgb(0, 180, 0));
                    case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthMedium:
                        return new SolidColorBrush(Color.FromRgb(232, 140, 0));
                    default:
						return new SolidColorBrush(Color.FromRgb(255, 255, 255));
                }
            }
        }

        public Brush Rect3Color
        {
            get
            {
                // The third bar lights only for Good and Best, and always in green.
                switch (m_Strength)
                {
                    case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthBest:
                        return new SolidColorBrush(Color.FromRgb(0, 180, 0));
                    case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthGood:
                        return new SolidColorBrush(Color.FromRgb(0, 180, 0));
                    case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthMedium:
                        return new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    default:
                        return new SolidColorBrush(Color.FromRgb(255, 255, 255));
                }
            }
        }

        public Brush Rect4Color
        {
            get
            {
                // The fourth bar lights only for Best, so Good shows three green bars and one
                // white bar.
                switch (m_Strength)
                {
                    case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthBest:
                        return new SolidColorBrush(Color.FromRgb(0, 180, 0));
                    case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthGood:
                        return new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    case PrivacyProtector.Interop.classes.PPEncoderObject.PassStrength.StrengthMedium:
                        return new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    default:
						return new SolidColorBrush(Color.FromRgb(255, 255, 255));
                }
            }
        }

		/// <summary>
		/// Skipping the raise when nothing is subscribed avoids a null invoke; SetStrength calls
		/// this once per derived property.
		/// </summary>
		private void notifyPropertyChanged(string property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}

		}
	}
}
