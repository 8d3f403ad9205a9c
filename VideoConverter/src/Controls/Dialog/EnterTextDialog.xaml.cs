using System.Windows;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace VideoConverter.Controls.Dialog
{
    /// <summary>
    /// Implements a generic dialog that is used to enter text
    /// </summary>
    public partial class EnterTextDialog : BaseDialog
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public EnterTextDialog(Window owner, string windowTitle, string inputBoxLabel)
        {
            // Hooks its own CanClose so input is validated before OK closes the dialog.
            InitializeComponent();
            Owner = owner;
            CanClose += EnterTextDialog_CanClose;

            TitleLabel.Content = windowTitle;
            InputLabel.Content = inputBoxLabel;

            // set focus to "input" box
            InputTextBox.Focus();
        }
        #endregion

        // called when the user wants to close the window
        bool EnterTextDialog_CanClose(bool bIsAborted)
        {
            // close the window if the abort button was pressed
            if (bIsAborted)
            {
                return true;
            }

            // else, call validation callback. If validation was OK, continue
            if (this.OnValidateInputText == null || this.OnValidateInputText(this, this.InputTextBox.Text))
            {
                // With no validator, any text is accepted, including empty text.
                return true;
            }

            // show focus
            this.InputTextBox.Focus();

            // validation failed, do not close!
            return false;
        }

        #region Custom event interface
        public delegate bool ValidateInputTextHandler(object sender, string inputText);
        /// <summary>
        /// A false return keeps the dialog open and puts focus back on the input box. With several
        /// subscribers, only the last handler's result counts.
        /// </summary>
        public event ValidateInputTextHandler OnValidateInputText;
        #endregion
        /// <summary>
        /// Returns "" unless OK closed the dialog. Otherwise returns the text box content
        /// untrimmed.
        /// </summary>
        public string InputText 
        { 
            get
            {
                if (!Result)
                {
                    return ""; // the dialog was canceled
                }

                string inputText = InputTextBox.Text;
                if (inputText == null || inputText.Length < 0)
                {
                    return "";
                }
                return inputText;
            }
        }
    }
}
