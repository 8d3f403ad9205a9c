/*
 * Draws a numbered stepper row: setStep stores the current and total step counts and rebuilds the
 * row from scratch. Step 1 always uses the active colors. Each later step up to the total is
 * active when its number is at most the current step, and inactive otherwise. Colors come from
 * application-wide resources looked up by key.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PrivacyProtector
{
	public partial class StepControl : UserControl, INotifyPropertyChanged
	{

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		private int m_TotalSteps;
		private int m_ActualStep;
		private string m_StepDescription;

		public StepControl()
		{
			this.InitializeComponent();
			this.DataContext = this;
		}

		public string StepDescription
		{
			get { return m_StepDescription; }
			set
			{
				m_StepDescription = value;
				notifyPropertyChanged("StepDescription");
			}
		}

		/// <summary>
		/// The current step comes first, then the total; because the row is cleared and rebuilt,
		/// repeated calls never duplicate items.
		/// </summary>
		public void setStep(int nActualPage, int nTotalPage)
		{
			m_TotalSteps = nTotalPage;
			m_ActualStep = nActualPage;
			updateControlItems();
		}


		private void updateControlItems()
		{
			//clear all items
			StepperItems.Children.Clear();

			//first item
			FirstStepItem first = new FirstStepItem();
			first.Number = "1";
			first.Fontsize = 16;
			string key = "StepperItemForegroundActive";
			// The cast throws if the resource under this key is not a SolidColorBrush.
			first.TextColor = (SolidColorBrush)Application.Current.Resources[key];
			key = "StepperItemBackgroundActive";
			first.DotColor = (SolidColorBrush)Application.Current.Resources[key];
			StepperItems.Children.Add(first);

			//middle items
			for (int i = 2; i <= m_TotalSteps; ++i)
			{
				MidStepItem next = new MidStepItem();
				next.Number = i.ToString();
				next.Fontsize = 16;

				// Example: with current step 2 of 4, step 2 is active and steps 3 and 4 are
				// inactive; a total of 0 or 1 draws only the first item.
				if (m_ActualStep < i)
				{
					key = "StepperItemForegroundInActive";
					next.TextColor = (SolidColorBrush)Application.Current.Resources[key];
					key = "StepperItemBackgroundInActive";
					next.DotColor = (SolidColorBrush)Application.Current.Resources[key];
				}
				else
				{
					key = "StepperItemForegroundActive";
					next.TextColor = (SolidColorBrush)Application.Current.Resources[key];
					key = "StepperItemBackgroundActive";
					next.DotColor = (SolidColorBrush)Application.Current.Resources[key];
				}
			
				StepperItems.Children.Add(next);
			}

		}

		private void notifyPropertyChanged(string property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}

		}
	}
}
