/*
 * A user control that exposes a dot brush, a text brush, a font size and a number string as
 * properties for its own bindings to read. Each setter stores the value and raises PropertyChanged
 * with the property's name. The constructor makes the control its own DataContext, so the bindings
 * refresh whenever a setter runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrivacyProtector
{
    /// <summary>
    /// Interaction logic for FirstStepItem.xaml
    /// </summary>
    public partial class FirstStepItem : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private Brush m_DotColor;
        private Brush m_TextColor;
        private double m_Fontsize;
        private string m_Number;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        
        public FirstStepItem()
        {
            InitializeComponent();
            // With the control as its own DataContext, bindings resolve DotColor, TextColor,
            // Fontsize and Number against these properties without any outside view model.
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
            get { return m_TextColor; }
            set
            {                
                m_TextColor = value;
                notifyPropertyChanged("TextColor");
            }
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




        /// <summary>
        /// Setters call this even when the new value equals the old one. When no handler is
        /// attached, nothing is raised.
        /// </summary>
        private void notifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

    }
}
