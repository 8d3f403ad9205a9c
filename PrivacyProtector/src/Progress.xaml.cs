using System.Windows;
using System.Windows.Controls;

namespace PrivacyProtector
{
	/// <summary>
	/// Busy indicator of a page that works in the background; marks a failed result.
	/// </summary>
	public partial class Progress : UserControl
	{
		public Progress()
		{
			InitializeComponent();
		}

		public void ShowProgress(bool bProgressVisible, bool bFail)
		{
			busyBar.Visibility = bProgressVisible ? Visibility.Visible : Visibility.Collapsed;
			failedMark.Visibility = bFail ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
