/*
 * Wraps a check box with a caption and text in a user control that binds to itself, so XAML
 * bindings read Caption, Text and Checked and refresh when their setters raise PropertyChanged. A
 * click on the box is passed on through UpdateClicked with this control's Id and the box's current
 * state. The click handler does not set the Checked property itself.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PrivacyProtector
{
    public partial class SettingsControl : UserControl, INotifyPropertyChanged
    {
        public delegate void UpdateClickedHandler(string sId, bool bChecked);

        private string m_sCaption;
        private string m_sText;
        private bool m_bIsChecked;
        private string m_sId;

        public event UpdateClickedHandler UpdateClicked;


        public SettingsControl(string sId, string sCaption, string sText, bool bIsChecked)
        {
            InitializeComponent();

            m_sCaption = sCaption;
            m_sText = sText;
            m_sId = sId;
            m_bIsChecked = bIsChecked;
            
            checkbox.Click += new RoutedEventHandler(Checkbox_OnClick);
            // This is set after the fields are filled, so the first binding pass sees the
            // constructor's values. The fields are written directly, so no PropertyChanged fires
            // during construction.
            this.DataContext = this;
        }
       
        public string Caption
        {
            get
            {
                return m_sCaption;
            }
            set
            {
                m_sCaption = value;
                notifyPropertyChanged("Caption");
            }      
        }

        public string Text
        {
            get
            {
                return m_sText;
            }
            set
            {
                m_sText = value;
                notifyPropertyChanged("Text");
            }
        }

        public string Id
        {
            get
            {
                return m_sId;
            }
        }

        public bool Checked
        {
            get
            {
                return m_bIsChecked;
            }
            set
            {
                m_bIsChecked = value;
                notifyPropertyChanged("Checked");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void notifyPropertyChanged(string info)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void Checkbox_OnClick(object sender, RoutedEventArgs e)
        {
            // An indeterminate box, where IsChecked is null, counts as unchecked, because
            // GetValueOrDefault gives false for null.
            bool bIsChecked = (checkbox.IsChecked.GetValueOrDefault() && checkbox.IsChecked.HasValue);
            if (UpdateClicked != null)
            {
                UpdateClicked(m_sId, bIsChecked);
            }
        }
    }
}
