/*
 * Displays one statistic, a description and a count, with alignment and margin values that the
 * XAML can bind. All four values are dependency properties registered as object with a null
 * default, so each accepts any value and can be set by binding, style or code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace PrivacyProtector.wizard.controls
{
	public partial class StatisticsItem
	{
		public StatisticsItem()
		{
		    InitializeComponent();
			// Lets the control's own XAML bind directly to the four properties below.
			DataContext = this;
		}

		public object StatisticsDescription
		{
			get { return GetValue(StatisticsDescriptionProperty); }
			set { SetValue(StatisticsDescriptionProperty, value); }
		}

		public static readonly DependencyProperty StatisticsDescriptionProperty =
			DependencyProperty.Register("StatisticsDescription", typeof(object), typeof(StatisticsItem), new PropertyMetadata(null));


		public object CountValue
		{
			get { return GetValue(CountValueProperty); }
			set { SetValue(CountValueProperty, value); }
		}

		public static readonly DependencyProperty CountValueProperty =
			DependencyProperty.Register("CountValue", typeof(object), typeof(StatisticsItem), new PropertyMetadata(null));

		/// <summary>
		/// Typed as object, so nothing checks that a set value is a real alignment.
		/// </summary>
		public object HorzAlign
		{
			get { return GetValue(HorzAlignProperty); }
			set { SetValue(HorzAlignProperty, value); }
		}

		public static readonly DependencyProperty HorzAlignProperty =
			DependencyProperty.Register("HorzAlign", typeof(object), typeof(StatisticsItem), new PropertyMetadata(null));


		public object OffsetMargin
		{
			get { return GetValue(OffsetMarginProperty); }
			set { SetValue(OffsetMarginProperty, value); }
		}

		public static readonly DependencyProperty OffsetMarginProperty =
			DependencyProperty.Register("OffsetMargin", typeof(object), typeof(StatisticsItem), new PropertyMetadata(null));
	}
}
