/*
 * Base class for modal chromeless dialogs whose OK and Cancel buttons come from the control
 * template. The static constructor directs style lookup to BaseDialog, and the instance
 * constructor adds a fallback style and centering on Loaded. OnApplyTemplate finds the named
 * parts, rewires their click handlers and binds their visibility and enabled state to ShowOkButton
 * and ShowAbortButton. HandleShowModal blurs the main window, shows the dialog and returns Result.
 * A click asks CanClose, sets Result and closes. OnClosing delays the real close until the main
 * window has reverted its background.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MovieStudio.Interop.Profile;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace VideoConverter.Controls.Dialog
{
    [TemplatePart(Name = "PART_OKButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_BottomPanel", Type = typeof(StackPanel))]
    [TemplatePart(Name = "PART_ButtonPanel", Type = typeof(StackPanel))]
    public class BaseDialog : ChromelessWindow
    {
        #region Members
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Stays false until the background revert callback has run; OnClosing uses it to let the
        /// second close request through.
        /// </summary>
        protected bool m_bShouldClose;

        protected Button m_okButton;
        protected Button m_cancelButton;
        protected StackPanel m_BottomPanel;
        protected StackPanel m_buttonPanel;
        #endregion

        /// <summary>
        /// Static constructor
        /// </summary>
        static BaseDialog()
        {
            // Derived dialogs inherit this metadata, so they use the BaseDialog style unless they
            // override it themselves.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseDialog), new FrameworkPropertyMetadata(typeof(BaseDialog)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseDialog()
        {
            m_okButton = null;
            m_cancelButton = null;

            Init();

            // Centering waits for Loaded because Owner and the size are only known after
            // construction.
            this.Loaded += new RoutedEventHandler(BaseDialog_Loaded);

            this.Resizable = false;
            this.Moveable = true;

            this.BlurMainWindow = true;

            if (this.Style == null)
            {
                Style = System.Windows.Application.Current.Resources["VideoConverter.Style.ModalPopupDialog"] as Style;
            }

            log.Info("Created Dialog");
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~BaseDialog()
        {
            if (m_okButton != null)
            {
                // A new delegate for the same method and instance compares equal to the registered
                // one, so this removes the handler.
                m_okButton.Click -= new RoutedEventHandler(m_okButton_Click);
            }
            m_okButton = null;

            if (m_cancelButton != null)
            {
                m_cancelButton.Click -= new RoutedEventHandler(m_cancelButton_Click);
            }
            m_cancelButton = null;

            m_BottomPanel = null;
            m_buttonPanel = null;
        }

        /// <summary>
        /// Shows the modal dialog
        /// </summary>
        /// <returns></returns>
        public bool HandleShowModal()
        {
            // Blurring must come first because ShowDialog blocks until the dialog closes.
            if (BlurMainWindow)
            {
                AppInfo.Instance.MainWindow.BlurBackground();
            }

            this.ShowDialog();

            // Result is false unless the OK path set it, including when the window was closed some
            // other way.
            return this.Result;
        }

        #region Callbacks
        /// <summary>
        /// Callback from UI, called when the dialog loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // A NaN Width or Height means automatic sizing, and centering is then skipped.
            if ((Owner != null) && (!Double.IsNaN(Width)) && (!Double.IsNaN(Height)))
            {
                CenterOnParent(Owner);
            }
        }

        /// <summary>
        /// Called when user clicks the dialog OK button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void m_okButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CanClose != null)
            {
                // OK passes false and Cancel passes true. With several handlers, only the last
                // handler's return value counts. A false return keeps the dialog open and Result
                // unchanged.
                if (!CanClose.Invoke(false))
                {
                    return;
                }

            }
            // Setting DialogResult is only allowed on a window opened with ShowDialog. WPF throws
            // if the window was opened with Show.
            this.DialogResult = true;
            this.Result = true;

            Close();
        }

        /// <summary>
        /// Called when user clicks the dialog Cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void m_cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CanClose != null)
            {
                if (!CanClose.Invoke(true))
                {
                    return;
                }
                
            }
            this.DialogResult = false;
            this.Result = false;

            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (BlurMainWindow )
            {
                if (! m_bShouldClose)
                {
                    // The first close request is cancelled while the background revert plays. Its
                    // callback sets the flag and closes again, and that second pass gets through.
                    // Without the flag, every close would be cancelled.
                    e.Cancel = true;

                    AppInfo.Instance.MainWindow.RevertBackground(() =>
                        {
                            m_bShouldClose = true;
                            Close();
                        });
                }
                else
                {
                    m_bShouldClose = true;
                    log.Info("Closing Dialog");
                }
            }
            else
            {
                m_bShouldClose = true;
                log.Info("Closing Dialog");
            }

            // Runs even when the close was cancelled, so Closing subscribers see e.Cancel set.
            base.OnClosing(e);
        }

        /// <summary>
        /// Called when the Dialog resources need to be loaded
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Without a template there are no parts to look up, and the previous references are
            // kept.
            if (Template == null)
            {
                return;
            }

            // Unsubscribing before the new lookup keeps repeated template applications from
            // attaching the handler twice.
            if (m_okButton != null)
            {
                m_okButton.Click -= new RoutedEventHandler(m_okButton_Click);
            }
            m_okButton = Template.FindName("PART_OKButton", this) as Button;
            if (m_okButton != null)
            {
                m_okButton.Click += new RoutedEventHandler(m_okButton_Click);

                var showOkBinding = new Binding("ShowOkButton");
                showOkBinding.Source = this;
                showOkBinding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
                m_okButton.SetBinding(Button.VisibilityProperty, showOkBinding);

                // The enabled state is bound to the same flag, so a hidden OK button is also
                // disabled.
                var buttonEnabledBinding = new Binding("ShowOkButton");
                buttonEnabledBinding.Source = this;
                m_okButton.SetBinding(Button.IsEnabledProperty, buttonEnabledBinding);
            }

            if (m_cancelButton != null)
            {
                m_cancelButton.Click -= new RoutedEventHandler(m_cancelButton_Click);
            }
            m_cancelButton = Template.FindName("PART_CancelButton", this) as Button;
            if (m_cancelButton != null)
            {
                m_cancelButton.Click += new RoutedEventHandler(m_cancelButton_Click);

                var showAbortBinding = new Binding("ShowAbortButton");
                showAbortBinding.Source = this;
                showAbortBinding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
                m_cancelButton.SetBinding(Button.VisibilityProperty, showAbortBinding);

                var buttonEnabledBinding = new Binding("ShowAbortButton");
                buttonEnabledBinding.Source = this;
                m_cancelButton.SetBinding(Button.IsEnabledProperty, buttonEnabledBinding);
            }

            // Either panel is null when the template lacks that part; users must check before use.
            m_BottomPanel = Template.FindName("PART_BottomPanel", this) as StackPanel;
            m_buttonPanel = Template.FindName("PART_ButtonPanel", this) as StackPanel;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Starts false and is set only by the OK and Cancel handlers or derived classes.
        /// </summary>
        public bool Result { get; protected set; }

        /// <summary>
        /// True if the transition back should be played when the dialog closes
        /// </summary>
        protected bool BlurMainWindow { get; set; }


        /// <summary>
        /// Instruct WPF to activate the "IsDefault" feature on the OK button.
        /// </summary>
        /// <param name="bIsDefault"></param>
        protected void setOkButtonAsDefault(bool bIsDefault)
        {
            // Has no effect before OnApplyTemplate, because the button is only found there.
            if (m_okButton == null)
            {
                return;
            }

            m_okButton.IsDefault = bIsDefault;
        }


        #region Dependency Properties

        /// <summary>
        /// Define the delegate for the CanClose event
        /// </summary>
        /// <returns></returns>
        public delegate bool BaseDialogCanCloseHandler(bool bIsAborted);
        /// <summary>
        /// The argument is true for Cancel and false for OK. Returning false keeps the dialog open.
        /// </summary>
        public event BaseDialogCanCloseHandler CanClose;

        /// <summary>
        /// Defines if the "OK" button should be displayed or not
        /// </summary>
        public static readonly DependencyProperty ShowOkButtonProperty = DependencyProperty.Register("ShowOkButton", typeof(bool), typeof(BaseDialog), new UIPropertyMetadata(true));
        /// <summary>
        /// Defaults to true, so both buttons show unless turned off.
        /// </summary>
        public bool ShowOkButton
        {
            get { return (bool)GetValue(ShowOkButtonProperty); }
            set { base.SetValue(ShowOkButtonProperty, value); }
        }

        /// <summary>
        /// Defines if the "Abort" button should be displayed or not
        /// </summary>
        public static readonly DependencyProperty ShowAbortButtonProperty = DependencyProperty.Register("ShowAbortButton", typeof(bool), typeof(BaseDialog), new UIPropertyMetadata(true));
        public bool ShowAbortButton
        {
            get { return (bool)GetValue(ShowAbortButtonProperty); }
            set { base.SetValue(ShowAbortButtonProperty, value); }
        }

        #region Bottom Content
        /// <summary>
        /// Defines the content to be displayed at the bottom of the dialog
        /// </summary>
        public static readonly DependencyProperty BottomContentProperty =
            DependencyProperty.Register("BottomContent",     // name
                                    typeof(object),                // type
                                    typeof(BaseDialog),          // owner
                                    new PropertyMetadata(null));   // no callback

        [System.ComponentModel.Description("Gets or sets the content to be displayed at the bottom left of the dialog.")]
        [System.ComponentModel.Category("Layout")]
        public object BottomContent
        {
            get { return GetValue(BottomContentProperty); }
            set { SetValue(BottomContentProperty, value); }
        }
        #endregion

       
        #endregion
        #endregion
    }
}
