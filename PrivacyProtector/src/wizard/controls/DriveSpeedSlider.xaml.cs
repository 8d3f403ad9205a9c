/*
 * Shows a slider over a list of drive speeds, with a canvas of text labels under it, one per
 * speed. The slider's Maximum and the labels are rebuilt by UpdateTickLabels whenever the control
 * resizes, the label template changes, the Speeds property is replaced or an observable Speeds
 * collection changes. Those rebuilds are queued on the Dispatcher rather than run inline. Changing
 * SelectedIndex does not rebuild anything: UpdateSelectedTick only swaps the opacity of two
 * existing labels, so it relies on canvas children lining up with speed indexes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.controls
{
	/// <summary>
	/// Interaction logic for DriveSpeedSlider.xaml
	/// </summary>
	public partial class DriveSpeedSlider : UserControl
	{
		public DriveSpeedSlider()
		{
			InitializeComponent();

			// Speeds is still unset here, so the UpdateTickLabels call after this only clears the
			// canvas and returns.
			this.slider.Maximum = 0;
			this.UpdateTickLabels();
		}

		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Queued rather than called directly, so the rebuild runs after this handler returns
			// and reads ActualWidth from there.
			this.Dispatcher.BeginInvoke(new Action(() => this.UpdateTickLabels()), null);
		}

		#region Properties

		#region TickLabelTemplate

		public static readonly DependencyProperty TickLabelTemplateProperty = DependencyProperty.Register("TickLabelTemplate", typeof(DataTemplate), typeof(DriveSpeedSlider), new PropertyMetadata(DefaultTickLabelTemplate, OnTickLabelTemplateChanged));

		/// <summary>
		/// Gets or sets the DataTemplate for a tick label.
		/// </summary>
		[Description("Gets or sets the DataTemplate for a tick label.")]
		[Category("Appearance")]
		public DataTemplate TickLabelTemplate
		{
			get { return (DataTemplate)GetValue(TickLabelTemplateProperty); }
			set { SetValue(TickLabelTemplateProperty, value); }
		}

		public static void OnTickLabelTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _sender = (DriveSpeedSlider)d;
			_sender.Dispatcher.BeginInvoke(new Action<DriveSpeedSlider>(
						_ctrl => _ctrl.UpdateTickLabels()), _sender);
		}
		#endregion

		/// <summary>
		/// A new template is built on every read. The one passed to PropertyMetadata above is taken
		/// once, when the property is registered.
		/// </summary>
		public static DataTemplate DefaultTickLabelTemplate
		{
			get
			{
				var dt = new DataTemplate();

				var stackPanel = new FrameworkElementFactory(typeof(StackPanel));
				stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

				var textBlock = new FrameworkElementFactory(typeof(TextBlock));
				textBlock.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
				textBlock.SetValue(TextBlock.MarginProperty, new Thickness(1, 0, 1, 0));
				textBlock.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0, 0, 0)));
				// A Binding with no path binds to the data context, which is the string CreateTick
				// puts in Content, so the label shows the speed text.
				textBlock.SetBinding(TextBlock.TextProperty, new Binding());

				stackPanel.AppendChild(textBlock);
				dt.VisualTree = stackPanel;

				return dt;
			}
		}

		#region Speeds

		public static readonly DependencyProperty SpeedsProperty = DependencyProperty.Register("Speeds", typeof(System.Collections.Generic.IEnumerable<DriveSpeed>), typeof(DriveSpeedSlider), new PropertyMetadata(null, OnSpeedsChanged));

		/// <summary>
		/// Gets or sets the list of available drive speeds.
		/// </summary>
		[Description("Gets or sets the list of available drive speeds.")]
		[Category("Appearance")]
		public ObservableCollection<DriveSpeed> Speeds
		{
			get { return (ObservableCollection<DriveSpeed>)GetValue(SpeedsProperty); }
			set { SetValue(SpeedsProperty, value); }
		}

		public static void OnSpeedsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _sender = (DriveSpeedSlider)d;

			// Detaching from the old collection stops a replaced list from still triggering
			// rebuilds of this control. Only ObservableCollection instances are subscribed; other
			// values are just read on the next rebuild.
			if (e.OldValue is ObservableCollection<DriveSpeed> _old)
				_old.CollectionChanged -= _sender.SpeedsCollection_CollectionChanged;

			if (e.NewValue is ObservableCollection<DriveSpeed> _new)
			{
				_new.CollectionChanged += _sender.SpeedsCollection_CollectionChanged;
			}
			_sender.Dispatcher.BeginInvoke(new Action<DriveSpeedSlider>(
				_ctrl => _ctrl.UpdateTickLabels()), _sender);
		}

		private void SpeedsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(new Action(() => this.UpdateTickLabels()), null);
		}
		#endregion

		#region SelectedIndex

		/// <summary>
		/// Defaults to -1, meaning nothing selected, and binds two-way without Mode being set in
		/// XAML.
		/// </summary>
		public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register
		(
			"SelectedIndex", typeof(int), typeof(DriveSpeedSlider), new FrameworkPropertyMetadata(-1,
			FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged)
		);

		/// <summary>
		/// Gets or sets the index of the selected DriveSpeed.
		/// </summary>
		[Description("Gets or sets the index of the selected DriveSpeed.")]
		[Category("Appearance")]
		public int SelectedIndex
		{
			get { return (int)GetValue(SelectedIndexProperty); }
			set { SetValue(SelectedIndexProperty, value); }
		}

		public static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _sender = (DriveSpeedSlider)d;
			var oldIndex = (int)e.OldValue;
			var newIndex = (int)e.NewValue;

			_sender.UpdateSelectedTick(oldIndex, newIndex);
		}
		#endregion

		#region TickLabelCanvasStyle

		public static readonly DependencyProperty TickLabelCanvasStyleProperty = DependencyProperty.Register
		(
			"TickLabelCanvasStyle",
			typeof(Style),
			typeof(DriveSpeedSlider),
			new FrameworkPropertyMetadata(FrameworkElement.DefaultStyleKeyProperty.DefaultMetadata.DefaultValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
		);

		/// <summary>
		/// Gets or sets the style of the canvas with the tick labels.
		/// </summary>
		[Description("Gets or sets the style of the canvas with the tick labels.")]
		[Category("Appearance")]
		public Style TickLabelCanvasStyle
		{
			get { return (Style)GetValue(TickLabelCanvasStyleProperty); }
			set { SetValue(TickLabelCanvasStyleProperty, value); }
		}
		#endregion

		#endregion

		private void UpdateTickLabels()
		{
			if (this.Speeds == null || this.Speeds.Count < 1)
			{
				this.slider.Maximum = 0;
			}
			else
			{
				// Maximum is the last index, so each whole slider value maps to a position in
				// Speeds; for 5 speeds the range is 0 to 4.
				this.slider.Maximum = this.Speeds.Count - 1;
			}

			this.bottomTicksCanvas.Children.Clear();

			// With zero or one speed this is 0, and the method stops after clearing, so no labels
			// are drawn.
			int ticksCount = (int)this.slider.Maximum;
			if (ticksCount <= 0)
				return;

			double ticksLeftIncrement = this.ActualWidth / ticksCount;
			// ticksCount / 2 is integer division before the conversion to double: for ticksCount 4
			// or 5 this gives 2.
			double halfTicks = ticksCount / 2;

			// The loop uses <= so the last speed, at index ticksCount, also gets a label.
			for (int tickIndex = 0; tickIndex <= ticksCount; tickIndex++)
			{
				DriveSpeed ds = this.Speeds[tickIndex];
				if (ds == null)
					continue;

				double tickLeft = tickIndex * ticksLeftIncrement;

				// The CreateTick() does not actually meausure the height,
				// because it's not in the visual tree; do it manually:
				ContentPresenter tick = this.CreateTick(ds.ToString());
				tick.SetValue(Canvas.OpacityProperty, this.SelectedIndex == tickIndex ? 1.0 : 0.5);
				tick.SetValue(Canvas.TopProperty, (double)0);
				tick.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				// Arranging at the origin is what fills in ActualWidth, which the placement below
				// reads. Canvas.Left is set afterwards.
				tick.Arrange(new Rect(0, 0, tick.DesiredSize.Width, tick.DesiredSize.Height));

				// The first label is left-aligned at 0. Labels whose width still fits when added
				// to the tick position are centred on it. Any other label is right-aligned against
				// the edge.
				if (tickIndex == 0)
				{
					tick.SetValue(Canvas.LeftProperty, (double)0);
				}
				else if (tickLeft + tick.ActualWidth <= this.ActualWidth)
				{
					double tickLeftWithLabelOffset = tickLeft - tick.ActualWidth / 2;

					// Centred labels are also nudged toward the middle by one pixel per step from
					// halfTicks. Example: width 400, 5 speeds, label width 30, so the increment is
					// 100. Index 1 gives 100 - 15 + 1 = 86. Index 3 gives 300 - 15 - 1 = 284.
					// Index 4 gives 400 + 30 > 400, so it is placed at 370.
					if (tickIndex < halfTicks)
					{
						tickLeftWithLabelOffset += (halfTicks - tickIndex);
					}
					else if (tickIndex > halfTicks)
					{
						tickLeftWithLabelOffset -= (tickIndex - halfTicks);
					}

					tick.SetValue(Canvas.LeftProperty, tickLeftWithLabelOffset);
				}
				else
				{
					tick.SetValue(Canvas.LeftProperty, this.ActualWidth - tick.ActualWidth);
				}
				this.bottomTicksCanvas.Children.Add(tick);
			}
		}

		private void UpdateSelectedTick(int oldIndex, int newIndex)
		{
			// Before any labels exist there is nothing to update. The next rebuild reads
			// SelectedIndex itself.
			if (this.bottomTicksCanvas == null || this.bottomTicksCanvas.Children.Count <= 0)
				return;

			int _countTicks = bottomTicksCanvas.Children.Count;

			// Out-of-range indexes, such as the default -1, are ignored on both sides.
			if (oldIndex >= 0 && oldIndex < _countTicks)
				bottomTicksCanvas.Children[oldIndex].Opacity = 0.5;

			if (newIndex >= 0 && newIndex < _countTicks)
				bottomTicksCanvas.Children[newIndex].Opacity = 1.0;
		}

		private ContentPresenter CreateTick(string text)
		{
			DataTemplate template = this.TickLabelTemplate;
			// A null TickLabelTemplate falls back to the built-in black centred text.
			if (template == null)
				template = DriveSpeedSlider.DefaultTickLabelTemplate;

			return new ContentPresenter
			{
				Content = text,
				ContentTemplate = template
			};
		}
	}
}
