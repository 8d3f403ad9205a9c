namespace PrivacyProtector.wizard.classes.ScanTreeview
{
    /// <summary>
    /// Receives caption and selection changes from a cleaner tree item: a child reports to its
    /// parent item, a root item to the SystemCleanerStatusControl.
    /// </summary>
    public interface INotifyParentObject
    {
        void HandleUpdateCaptionsRecurse();
        void HandleUpdateSelectionRecurse(bool bEnforceSelection, bool bQuiet);
    }
}
