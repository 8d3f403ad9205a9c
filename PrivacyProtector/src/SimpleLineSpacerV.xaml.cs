/*
 * A user control whose code only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PrivacyProtector
{
    public partial class SimpleLineSpacerV : UserControl
    {
        public SimpleLineSpacerV()
        {
            InitializeComponent();
        }
    }
}
