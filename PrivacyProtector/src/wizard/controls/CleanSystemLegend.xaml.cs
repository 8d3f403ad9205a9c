using System.Windows;
using System.Windows.Controls;

namespace PrivacyProtector.wizard.controls {
    /// <summary>
    /// legend for the cleaner statuscontrol
    /// </summary>
    public partial class CleanSystemLegend : UserControl {
        /// <summary>
        /// constructor
        /// </summary>
        public CleanSystemLegend() {
            // Loads the XAML layout; the legend has no code behaviour.
            InitializeComponent();
        } // end constructor
    } // end class
} // end ns
