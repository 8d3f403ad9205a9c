using Common.Wizard;

namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// Navigation bar of PrivacyProtector's wizards: Common's bar, whose help topics carry the
    /// wizard's prefix, and whose abort button shows only while a page's job runs.
    /// </summary>
    public class NavigationControl : DefaultNavigationControl
    {
        private readonly string m_sHelpPrefix;

        public NavigationControl(string helpId)
        {
            m_sHelpPrefix = helpId;
            AbortButtonVisible = false;
        }

        public bool AbortButtonVisible
        {
            get { return AbortButtonEnabled; }
            set { AbortButtonEnabled = value; }
        }
    }
}
