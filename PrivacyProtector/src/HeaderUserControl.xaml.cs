/*
 * A user control whose code-behind only builds its markup-defined content by calling
 * InitializeComponent in the constructor and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Media.Animation;


using Ash_Lang2;
using Peru;

namespace PrivacyProtector
{
	// ------------------------------------------------------------------
	public partial class HeaderUserControl : System.Windows.Controls.UserControl
	{

		// ------------------------------------------------------------------
		public HeaderUserControl()
		{
			this.InitializeComponent();
		}
		// ------------------------------------------------------------------
	}
}
