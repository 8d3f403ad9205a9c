using System.Collections.Generic;
using System.Collections.ObjectModel;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard.classes.ScanTreeview
{
    /// <summary>
    /// The objects of one cleaner group in a tree: adding, removing, counting, selecting and the
    /// result of cleaning them.
    /// </summary>
    public interface ICleanerScanTreeControl
    {
        ObservableCollection<CleanerScanTreeviewItem> RootItems { get; }
        void RemoveObject(int nObjectId, bool bIsGroupItem);
        void AddObject(int nObjectId, string sCaption, PrivacyLevel privacyLevel, int nTrialUsage);
        void SetCleanerResult(int nUniqueId, CleanerResult nResult);
        void SetSelectedItems(List<PrivacyLevel> levels);
        bool IsObjectSelected(int nUniqueId);
        void HandleUpdateCaptionsRecurse();
        void UpdateObjectCounter(int nUniqueId, int nCount);
    }
}
