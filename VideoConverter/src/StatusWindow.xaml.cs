using System;
using System.Windows.Input;
using Ash_Lang2.Interop;
using Common;

namespace VideoConverter
{
    /// <summary>
    /// The StatusWindow windows that s being displayed while the Movto conversion gets executed.
    /// </summary>
    public partial class StatusWindow : ChromelessWindow, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Delegate used to inform about a user abort processing
        /// </summary>
        /// <param name="isAbort"></param>
        public delegate void ProgressAbortHandler(bool isAbort);

        /// <summary>
        /// Notifies about the change of one or more properties.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when a user aborts processing i.e. clicks "cancel"
        /// </summary>
        public event ProgressAbortHandler ProgressAbort;

        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public StatusWindow(System.Windows.Window parent)
        {
            InitializeComponent();
            m_mainWindow = parent;
            // base.Init runs after InitializeComponent, so the named elements already exist when
            // it is called.
            base.Init();

            Moveable = false;
            Resizable = false;
            CenterOnParent(m_mainWindow);

            ShowInTaskbar = false;
            // A value of 0 makes PercentString empty until the first progress value arrives.
            Value = 0;
            button_close.Visibility = System.Windows.Visibility.Visible;

            KeyUp += new KeyEventHandler(StatusWindow_KeyUp);
            // Bindings resolve against the window itself, which lets them reach PercentString.
            DataContext = this;
        }
        #endregion

        #region Event handling
        /// <summary>
        /// Escape behaves like the close button: it reports an abort and then hides the window.
        /// </summary>
        private void StatusWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (ProgressAbort != null)
                {
                    ProgressAbort.Invoke(true);
                }

                HideWindow();
            }
        }

        #endregion

        #region Public properties/methods

        /// <summary>
        /// Sets windows visible & puts background blurred
        /// </summary>
        public void ShowWindow()
        {
            // ShowWindow and HideWindow come as a pair. Closing the window any other way leaves
            // the main window blurred.
            base.Show();
            AppInfo.Instance.MainWindow.BlurBackground();
        }

        /// <summary>;
        /// Hides windows & reverts background
        /// </summary>
        public void HideWindow()
        {
            AppInfo.Instance.MainWindow.RevertBackground();
            // After Close the window cannot be shown again, so a new StatusWindow is needed for
            // each run.
            Close();
        }

        /// <summary>
        /// Gets or sets the state of the CloseButton
        /// </summary>
        public bool IsCloseButtonVisible
        {
            // IsVisible is also false while the window itself is hidden, even if the button's
            // Visibility is Visible.
            get { return button_close.IsVisible; }
            set
            {
                if (value == true)
                {
                    button_close.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    button_close.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current value
        /// </summary>
        public int Value
        {
            get { return m_nValue; }
            // Only PercentString is announced. Maximum raises no notification, so it should be set
            // before Value.
            set { m_nValue = value; OnPropertyChanged("PercentString"); }
        }

        /// <summary>
        /// Gets or sets the maximum value 
        /// </summary>
        public int Maximum
        {
            get { return m_nMaximum; }
            set { m_nMaximum = value; }
        }


        /// <summary>
        /// Gets the percent string
        /// </summary>
        public string PercentString
        {
            get 
            {
                // Zero or negative progress shows no text at all.
                if (Value <= 0) return "";

                // With Value 25 and Maximum 200 this gives 12.5, shown as "13 %". Below 0.5
                // percent the "#####" pattern prints no digits and the text is just " %".
                double fValue = (100.00 * Value) / Maximum;
                return String.Format("{0:#####} %", fValue);
            }
        }
        #endregion

        #region Private helpers

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        } 

        #endregion

        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ProgressAbort != null)
            {
                ProgressAbort.Invoke(true);
            }
            HideWindow();
        }
        private int m_nValue;
        private int m_nMaximum;
        private readonly System.Windows.Window m_mainWindow;
    }
}
