/*
 * A WPF control that holds a dot color, a text color, a font size and a number string as
 * properties. Each setter stores the value and then raises PropertyChanged under that property's
 * name, so anything bound to the control re-reads it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PrivacyProtector
{
	public partial class MidStepItem : UserControl, INotifyPropertyChanged
	{
		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged; 
		
		#endregion

		private Brush m_DotColor;
		private Brush m_TextColor;
		private double m_Fontsize;
		private string m_Number;

		public MidStepItem()
		{
			this.InitializeComponent();
			// With the control as its own data context, bindings inside it resolve against these
			// properties.
			this.DataContext = this;
		}

		public Brush DotColor
		{
			get { return m_DotColor; }
			set
			{
				m_DotColor = value;
				notifyPropertyChanged("DotColor");
			}
		}

		public Brush TextColor
		{
			get { return m_TextColor;}
			set
			{
				m_TextColor = value;
				notifyPropertyChanged("TextColor");}
		}

		public double Fontsize
		{
			get { return m_Fontsize; }
			set
			{
				m_Fontsize = value;
				notifyPropertyChanged("Fontsize");
			}
		}

		public string Number
		{
			get { return m_Number; }
			set
			{
				m_Number = value;
				notifyPropertyChanged("Number");
			}
		}

		private void notifyPropertyChanged(string property)
		{
			// Skipping the raise when nothing is subscribed avoids a null invoke; setters raise it
			// even when the new value equals the old one.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}

		}
	}
}
