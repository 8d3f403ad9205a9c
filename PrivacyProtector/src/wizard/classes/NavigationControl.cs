using Common;
using Common.Wizard;

namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// Navigation bar of PrivacyProtector's wizards: Common's bar, whose help topics carry the
    /// wizard's prefix, and whose abort button an abortable page's job switches on and off.
    /// </summary>
    public class NavigationControl : DefaultNavigationControl, INavigationControl
    {
        private readonly string m_sHelpPrefix;

        public NavigationControl(string helpId)
        {
            m_sHelpPrefix = helpId;
            AbortButtonVisible = false;
        }

        /// <summary>
        /// The wizard sets the page's topic; the help button and F1 ask for the prefixed one.
        /// </summary>
        public new string HelpTopic
        {
            get { return base.HelpTopic; }
            set { base.HelpTopic = m_sHelpPrefix + value; }
        }

        public bool AbortButtonVisible
        {
            get { return AbortButtonEnabled; }
            set { AbortButtonEnabled = value; }
        }
    }
}
