using System;
using Common;

namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// A wizard page that runs a background job: it reports its progress to the wizard (which shows
    /// the abort button meanwhile) and can be aborted.
    /// </summary>
    public interface IAbortableWizardPage : IWizardPage
    {
        event Constants.OnProgressHandler ProgressChange;

        /// <summary>
        /// Weak reference to the IWizard that holds the page.
        /// </summary>
        WeakReference ParentWizard { get; set; }

        bool IsAborted { get; }

        void AbortProcess();
    }
}
