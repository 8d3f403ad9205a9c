using Ash_Lang2.Interop;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard
{
    /// <summary>
    /// Checks of the wizard pages.
    /// </summary>
    public static class utils
    {
        /// <summary>
        /// False, after telling the user, when the destination folder lies on a read-only medium.
        /// </summary>
        public static bool CheckReadOnlyDestinationFolder(Peru.Uri folder)
        {
            if (!PPApp.Instance.IsFileOnReadOnlyMedium(folder))
                return true;

            MainWindow.Instance.ShowMessage(
                Lang._("PrivacyProtector.DestinationPage.ReadOnly.Text", "The destination folder is on a read-only medium. Please choose another folder."),
                Lang._("PrivacyProtector.DestinationPage.ReadOnly.Caption", "Read-only destination"),
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, 0);
            return false;
        }
    }
}
