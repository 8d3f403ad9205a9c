using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace PrivacyProtector.wizard.CleanerScanTreeview {
    /// <summary>
    /// treeview item
    /// </summary>
    public partial class HeaderToggleControl : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// change listener for the checked attribute is simultaneously used for the dependency property
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void isCheckedPropertyChanged(
            DependencyObject d,
            System.Windows.DependencyPropertyChangedEventArgs e) {

            ((HeaderToggleControl)d).IsChecked = (bool)e.NewValue;
        } // end method isCheckedPropertyChanged
        /// <summary>
        /// dependency property for the checked status
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsCheckedDependencyProperty =
            System.Windows.DependencyProperty.Register(
            "IsChecked",
            typeof(Boolean),
            typeof(HeaderToggleControl),
            new PropertyMetadata(isCheckedPropertyChanged));

        /// <summary>
        /// constructor
        /// </summary>
        public HeaderToggleControl() {
            // InitializeComponent must run first so the named grid and rectangle exist and the
            // XAML MouseDown handler is attached.
            InitializeComponent();

            // Bindings inside this control's XAML resolve against the control's own properties.
            // This replaces any DataContext the control would otherwise inherit from its parent.
            DataContext = this;
        } // end constructor

        /// <summary>
        /// checked status dependency property
        /// </summary>
        public bool IsChecked {
            get {
                return (bool)GetValue(IsCheckedDependencyProperty);
            }
            set {
                // A change raised through the dependency property reaches this setter again
                // through the change callback. SetValue with an unchanged value fires no further
                // callback, so the loop stops after one pass. PropertyChanged may be raised more
                // than once for one toggle.
                SetValue(IsCheckedDependencyProperty, value);
                OnPropertyChanged("IsChecked");
            }
        } // end prop IsChecked

        #region INotifyPropertyChanged Members

        /// <summary>
        /// <see cref="INotifyPropertyChanged"/>
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// notify on user interface update
        /// </summary>
        /// <param name="propertyName">property name that changed</param>
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        } // end method OnPropertyChanged

        #endregion

        /// <summary>
        /// reverse checked attribute value when user has pressed the rectangle or the text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onMouseDown(object sender, MouseButtonEventArgs e) {
            // Any mouse button on the grid flips the state, and bindings on IsChecked see the
            // change.
            IsChecked = !IsChecked;
        } // end method
    } // end clas
} // end ns
