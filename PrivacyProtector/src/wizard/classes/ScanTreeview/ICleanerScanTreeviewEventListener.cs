namespace PrivacyProtector.wizard.classes.ScanTreeview
{
    /// <summary>
    /// Receives selection and click notifications from the cleaner tree view.
    /// </summary>
    public interface ICleanerScanTreeviewEventListener
    {
        void onTreeViewItemSelected(CleanerScanTreeviewItem treeviewItem);
        void onTreeViewItemClicked(CleanerScanTreeviewItem treeviewItem);
    }
}
