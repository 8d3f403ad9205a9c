using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Markup;

namespace Common.Wizard
{
    // Delegates, which are also part of the WizardPageHost interface
    // for event delivery.
    namespace Delegates
    {
        /// <summary>
        /// Fired when the abort-button is hit.
        /// </summary>
        public delegate void AbortClickHandler(Object sender, IWizardPage currentPage);

        /// <summary>
        /// Fired when help-button is clicked.
        /// </summary>
        public delegate void HelpClickHandler(object sender, string sHelpTopic);

    }

}
