/*
 * Models one node of the cleaner scan tree as a bindable view-model: either a root group or a
 * child object, with a violation counter, selection state, icon and status text. Children are
 * created through AddChild, which passes the parent as the child's INotifyParentObject.
 * HandleUpdateCaptionsRecurse and HandleUpdateSelectionRecurse therefore climb from a node through
 * each ancestor, raising PropertyChanged for AdditionalText at every step. Roots derive their
 * counts from their children, and selecting a root enables or disables its direct children. The
 * Selected getter and both selection setters are gated by
 * MainWindow.Instance.IsScanControlEnabledInTrial for the item's trial-usage value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.Windows;
using Ash_Lang2.Interop;

namespace PrivacyProtector.wizard.classes.ScanTreeview
{
    public class CleanerScanTreeviewItem : INotifyPropertyChanged, INotifyParentObject
    {
        /// <summary>
        /// Shared counter that hands out Id values in construction order, starting at 0 for the
        /// first item created in the process.
        /// </summary>
        private static int _globalId;

        private ImageSource m_icon;


        /// <summary>
        /// Held weakly, so once the parent is collected, Parent returns null and the node reports
        /// itself as a root.
        /// </summary>
        private WeakReference m_parent;
        private object m_childrenLock = new object();
        private ObservableCollection<CleanerScanTreeviewItem> m_children = new ObservableCollection<CleanerScanTreeviewItem>();
        private int m_nCounter;
        private bool m_bSelected;
        private int m_nObjectId;
        private bool m_bCheckBoxvisibility;
        private string m_uniqueGroupName;
        private PrivacyProtector.Interop.classes.PrivacyLevel m_privacyLevel;
        private PrivacyProtector.Interop.classes.CleanerResult m_Cleanerresult = PrivacyProtector.Interop.classes.CleanerResult.cr_notNecassary;
        private bool m_bEnabled;
        private int m_nTrialUsage;

        /// <summary>
        /// Receives the upward recursion calls; for items made by AddChild, this is the parent
        /// item.
        /// </summary>
        INotifyParentObject m_pNotifyObject;

        public CleanerScanTreeviewItem(INotifyParentObject pNotifyObject, int nObjectId, string caption, string uniqueGroupname, PrivacyProtector.Interop.classes.PrivacyLevel privacyLevel, int nTrialUsage)
        {
            m_bEnabled = true;
            m_nTrialUsage = nTrialUsage;
            m_pNotifyObject = pNotifyObject;
            this.Id = _globalId;
            ++_globalId;
            m_nObjectId = nObjectId;
            this.Caption = caption;
            this.EnumIndex = -1;
            m_nCounter = 0;
            // Starts selected only when the level is pl_unknown or compares at or above pl_okay,
            // and only if the trial check for nTrialUsage passes.
            m_bSelected = (privacyLevel >= PrivacyProtector.Interop.classes.PrivacyLevel.pl_okay || privacyLevel == PrivacyProtector.Interop.classes.PrivacyLevel.pl_unknown) && MainWindow.Instance.IsScanControlEnabledInTrial(m_nTrialUsage);
            m_uniqueGroupName = uniqueGroupname;
            m_privacyLevel = privacyLevel;
            m_Cleanerresult = PrivacyProtector.Interop.classes.CleanerResult.cr_notNecassary;
            this.CheckBoxVisibility = System.Windows.Visibility.Visible;
        }

        ~CleanerScanTreeviewItem()
        {
            m_icon = null;

            lock (m_childrenLock)
            {
                foreach (CleanerScanTreeviewItem child in m_children)
                {
                    child.m_parent = null;
                }
            }
        }


        public PrivacyProtector.Interop.classes.PrivacyLevel PrivacyLevel
        {
            get
            {
                return m_privacyLevel;
            }
            set
            {
                m_privacyLevel = value;
            }
        }

        public System.Windows.Thickness ElementMargin
        {
            get
            {
                if (this.IsRoot == false)
                {
                    return new Thickness(2,2,2,2);
                }
                return new Thickness(0, 8, 0, 8);
            }
        }

        public bool IsRoot
        {
            get
            {
                return this.Parent == null;
            }
        }


        public int ObjectId
        {
            get
            {
                return this.m_nObjectId;
            }
        }

        /// <summary>
        /// The setter always wraps the value, even null; the getter returns null both for a parent
        /// never set and for one already collected.
        /// </summary>
        public CleanerScanTreeviewItem Parent
        {
            get
            {
                if (m_parent == null) return null;
                return ((CleanerScanTreeviewItem)m_parent.Target);
            }
            set
            {
                m_parent = new WeakReference(value);
            }
        }

        public Brush BackgroundColor
        {
            get
            {
                if (this.IsRoot)
                {
                    return (System.Windows.Media.SolidColorBrush)Application.Current.Resources["CleanerTreeRootItemColor"];
                }
                return (System.Windows.Media.SolidColorBrush)Application.Current.Resources["CleanerTreeSubItemColor"];
            }
        }

        /// <summary>
        /// Removes only the first child with a matching ObjectId, and the break also stops the
        /// enumeration right after the collection is modified. The ObservableCollection reports the
        /// removal to bindings itself, so only AdditionalText is raised here.
        /// </summary>
        public void RemoveChild(int nObjectId)
        {
            lock (m_childrenLock)
            {
                foreach (CleanerScanTreeviewItem child in m_children)
                {
                    if (child.ObjectId == nObjectId)
                    {
                        m_children.Remove(child);
                        break;
                    }
                }
            }
            notifyPropertyChanged("AdditionalText");
        }

        public CleanerScanTreeviewItem AddChild(int nObjectId, string sCaption, PrivacyProtector.Interop.classes.PrivacyLevel privacyLevel, int nTrialUsage)
        {
            // Passing this as the notify object routes the child's recursion calls to this item;
            // Parent is set separately so IsRoot and the weak back-reference work.
            CleanerScanTreeviewItem childItem = new CleanerScanTreeviewItem(this, nObjectId, sCaption, null, privacyLevel, nTrialUsage);
            childItem.Parent = this;
            lock(m_childrenLock)
            {
                m_children.Add(childItem);
            }
            notifyPropertyChanged("Children");
            notifyPropertyChanged("AdditionalText");

            return childItem;
        }


        public ObservableCollection<CleanerScanTreeviewItem> Children
        {
            get 
            {
                lock (m_childrenLock)
                {
                    return m_children;
                }
            }
            set
            {
                lock(m_childrenLock)
                {
                    m_children = value;
                }
                notifyPropertyChanged("Children");
                notifyPropertyChanged("AdditionalText");
            }
        }

        public void HandleUpdateCaptionsRecurse()
        {
            if (m_pNotifyObject != null) m_pNotifyObject.HandleUpdateCaptionsRecurse();
            notifyPropertyChanged("AdditionalText");
        }

        /// <summary>
        /// When forced to select an unselected node, setting Selected or SetSelectedQuiet re-enters
        /// this method with m_bSelected now true, and that re-entry does the forwarding, so
        /// returning here avoids forwarding twice. Example: checking a child calls the parent with
        /// true; an unchecked parent selects itself and, through the re-entry, passes the selection
        /// up to its own notify object. Unchecking a child passes false, which only forwards and
        /// refreshes counts, so ancestors stay selected. If the trial check blocks the setter,
        /// nothing is forwarded.
        /// </summary>
        public void HandleUpdateSelectionRecurse(bool bEnforceSelection, bool bQuiet)
        {
            if(bEnforceSelection && !m_bSelected)
            {
                if (bQuiet)
                {
                    this.SetSelectedQuiet = true;
                } else
                {
                    this.Selected = true;
                }
                return;
            }
            if (m_pNotifyObject != null) m_pNotifyObject.HandleUpdateSelectionRecurse(m_bSelected, bQuiet);
            notifyPropertyChanged("AdditionalText");
        }

        public System.Windows.Visibility CheckBoxVisibility
        {
            get
            {
                // Only the Visible state is stored, so any other value set reads back as Hidden
                // and Collapsed is never returned.
                if (!m_bCheckBoxvisibility)
                {
                    return System.Windows.Visibility.Hidden;
                }
                return System.Windows.Visibility.Visible;
            }
            set
            {
                m_bCheckBoxvisibility = value == System.Windows.Visibility.Visible;
                notifyPropertyChanged("CheckBoxVisibility");
            }
        }

        /// <summary>
        /// Any result other than cr_notNecassary replaces the counter text in AdditionalText with
        /// the result's enum name.
        /// </summary>
        public void SetCleanerResult(PrivacyProtector.Interop.classes.CleanerResult nResult)
        {
            m_Cleanerresult = nResult;
            notifyPropertyChanged("AdditionalText");
        }

        public System.Windows.Visibility LockVisibility
        {
            get
            {
                if (!MainWindow.Instance.IsScanControlEnabledInTrial(m_nTrialUsage)) {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Mirrors the Selected setter, but passes bQuiet along. When the trial check fails, it
        /// silently ignores the value instead of calling IxveNoHelper.
        /// </summary>
        public bool SetSelectedQuiet
        {
            set
            {
                if (MainWindow.Instance.IsScanControlEnabledInTrial(m_nTrialUsage)){
                    m_bSelected = value;
                    notifyPropertyChanged("Selected");
                    this.HandleUpdateSelectionRecurse(m_bSelected, true);

                    if (this.IsRoot)
                    {
                        lock (m_childrenLock)
                        {
                            foreach (CleanerScanTreeviewItem child in m_children)
                            {
                                child.Enabled = m_bSelected;
                            }
                        }
                    }
                }
            }
        }

        public bool Selected
        {
            get
            {
                // The stored flag is ANDed with the trial check, so an item stored as selected
                // reads as unselected while the check fails.
                return m_bSelected && MainWindow.Instance.IsScanControlEnabledInTrial(m_nTrialUsage);
            }
            set
            {
                if (!MainWindow.Instance.IsScanControlEnabledInTrial(m_nTrialUsage))
                {
                    IxveNoHelper.ExecuteIxveNoMenuIdBuyNow("x-pos=buynow_side_bar_lock_trial_finished");
                    return;
                }

                m_bSelected = value;
                notifyPropertyChanged("Selected");
                this.HandleUpdateSelectionRecurse(m_bSelected, false);

                // Only a root pushes its selection to its direct children as Enabled; deeper
                // levels are left untouched.
                if(this.IsRoot)
                {
                    lock(m_childrenLock)
                    {
                        foreach (CleanerScanTreeviewItem child in m_children)
                        {
                            child.Enabled = m_bSelected;
                        }
                    }
                }
            }
        }

        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
            set
            {
                m_bEnabled = value;
                notifyPropertyChanged("Enabled");
            }
        }

        public ImageSource Icon
        {
            get
            {

                // Loaded lazily: the group name picks the image when present, otherwise the
                // privacy level's enum name does. A failed load leaves m_icon null, so the next
                // read tries again.
                if (m_icon == null && !String.IsNullOrWhiteSpace(m_uniqueGroupName))
                {
                    m_icon = loadFromUri(m_uniqueGroupName);
                }
                else if (m_icon == null)
                {
                    m_icon = loadFromUri(m_privacyLevel.ToString());
                }

                return m_icon;
            }
        }

        private BitmapImage loadFromUri(String name)
        {
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();

                String fullName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                // Resolves Resources/icon_cleaner_<name>.png as a resource of the executing
                // assembly, e.g. icon_cleaner_pl_okay.png for an item with no group name and level
                // pl_okay.
                bitmap.UriSource = new Uri("pack://application:,,,/" + fullName + ";component/Resources/icon_cleaner_"+name+".png");
                bitmap.EndInit();
                // Freezing makes the bitmap read-only so it can be used from threads other than
                // the one that created it. Any exception during loading is swallowed and yields
                // null.
                if (bitmap.CanFreeze) bitmap.Freeze();
                return bitmap;
            }
            catch (Exception)
            {

            }
            return null;
        }

        
        public string Caption
        {
            get;
            set;
        }

        public int ElementCounter
        {
            get
            {
                // A root ignores its stored m_nCounter and sums its children's counters
                // recursively; e.g. children holding 3 and 4 give 7, and no children give 0.
                if (this.IsRoot)
                {
                    lock(m_childrenLock)
                    {
                        if (m_children.Count > 0) return m_children.Sum(child => child.ElementCounter);
                        return 0;
                    }
                }
                return m_nCounter;
            }
            set
            {
                m_nCounter = value;
                // Refreshes this item's text and then climbs to its ancestors, since root totals
                // depend on child counts.
                this.HandleUpdateCaptionsRecurse();
            }
        }

        public string AdditionalText
        {
            get
            {
                // Counter text is shown only while no cleaner result has been set.
                if (m_Cleanerresult == PrivacyProtector.Interop.classes.CleanerResult.cr_notNecassary)
                {
                    if (this.IsRoot)
                    {
                        if (this.ElementCounter > 0)
                        {
                            // Localized template with a built-in fallback. With children counting
                            // 3 and 4 where only the first is selected, a selected root shows (3 /
                            // 7).
                            var retVal = Lang._("PrivacyProtector.CleanerTreeItem.GroupViolationsCounter", "(%PARTIAL% / %TOTAL%)");
                            retVal = retVal.Replace("%TOTAL%", this.ElementCounter.ToString());
                            retVal = retVal.Replace("%PARTIAL%", this.PartialCount.ToString());
                            return retVal;
                        }
                        return Lang._("PrivacyProtector.CleanerTreeItem.NoViolations", "No privacy issues found");
                    }

                    var retVal2 = Lang._("PrivacyProtector.CleanerTreeItem.ObjectViolationsCounter", "(%TOTAL%)");
                    retVal2 = retVal2.Replace("%TOTAL%", this.ElementCounter.ToString());
                    // A localized template that contains %PARTIAL% gets the partial count here as
                    // well.
                    retVal2 = retVal2.Replace("%PARTIAL%", this.PartialCount.ToString());
                    return retVal2;
                }

                return m_Cleanerresult.ToString();
            }
        }

        public int PartialCount
        {
            get
            {
                int retVal = 0;

                lock (m_childrenLock)
                {
                    // Counts nothing unless this item reads as Selected. A selected leaf
                    // contributes its whole ElementCounter, and a selected parent contributes the
                    // sum of its children's partial counts, so deselected branches drop out. Each
                    // node locks its own children, so the recursion takes one lock per level.
                    if(this.Selected)
                    {
                        if (m_children.Count == 0) retVal += this.ElementCounter;
                        else retVal += m_children.Sum(child => child.PartialCount);
                    }
                }

                return retVal;
            }
        }

        public int EnumIndex
        {
            get;
            set;
        }
        public int Id
        {
            get;
            set;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the names passed must match the
        /// bound property names.
        /// </summary>
        private void notifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

    }
}
