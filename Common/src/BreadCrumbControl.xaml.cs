/*
 * Shows a row of breadcrumb items and keeps two parallel lists, the items and their natural
 * widths, which stay index-aligned because they are only ever added to and cleared together.
 * Whenever an item is added, the lists are cleared or a measure pass runs, the visible children
 * are rebuilt from those lists for the current width. When the items do not fit, items are dropped
 * from position 1 onward and one "..." item takes their place, so the first item and the trailing
 * items stay visible. SetItemsAnimation fades the old row out, waits on a timer, then sets the new
 * items and fades them in. Context menu requests from any item are passed on through the control's
 * own event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Common
{
    public partial class BreadCrumbControl : StackPanel
    {
        public delegate void BreadCrumbControlPopulateHandler(BreadCrumbControl sender, BreadCrumbControlPopulateListArgs args);

        /// <summary>
        /// Duration in seconds. The fade-in uses all of it, the fade-out uses half (0.15 s), and
        /// the timer in SetItemsAnimation waits all of it (300 ms).
        /// </summary>
        private static readonly double CLEAR_STORYBOARD_DURATION = 0.3D;

        public event BreadCrumbControlPopulateHandler PopulateContextMenu;

        /// <summary>
        /// The width at index i in itemMeasures belongs to the item at index i here. updateChildren
        /// relies on this to subtract the right width for each item it drops.
        /// </summary>
        private List<BreadCrumbControlItem> items = new List<BreadCrumbControlItem>();
        private List<double> itemMeasures = new List<double>();

        public BreadCrumbControl()
        {
            this.InitializeComponent();
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            // Rebuilds the children for the width on offer before the base StackPanel measures
            // them, so the overflow decision follows every resize.
            updateChildren(constraint.Width);
            return base.MeasureOverride(constraint);
        }

        public void AddItem(BreadCrumbControlItem item)
        {
            // The handler is attached once per AddItem call, so an item added twice forwards each
            // request twice.
            item.PopulateContextMenu += new BreadCrumbControlItem.BreadCrumbControlItemPopulateHandler(item_PopulateContextMenu);
            items.Add(item);
            // Measured with unlimited space so the stored width is the item's full natural width,
            // independent of the room the panel has left.
            item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            itemMeasures.Add(item.DesiredSize.Width);
            // Rebuilds the row on every add, so SetItems with n items rebuilds it n times. Before
            // the first layout, ActualWidth is 0 and everything past the first two items collapses
            // into "..." until a measure pass runs with the real width.
            updateChildren(this.ActualWidth);
        }

        public void Clear()
        {
            items.Clear();
            itemMeasures.Clear();
            updateChildren(this.ActualWidth);
        }

        /// <summary>
        /// Starts a fade-out of each child's opacity from 1 to 0 over half the duration, easing
        /// out. The children stay in the panel and only turn transparent.
        /// </summary>
        private void runClearStoryboard()
        {
            foreach (UIElement child in this.Children)
            {
                if (child is FrameworkElement)
                {
                    FrameworkElement element = (FrameworkElement)child;
                    Storyboard storyboard = new Storyboard();
                    DoubleAnimationUsingKeyFrames doubleAnimation = new DoubleAnimationUsingKeyFrames();

                    EasingDoubleKeyFrame first = new EasingDoubleKeyFrame(1.0D, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0D)));
                    EasingDoubleKeyFrame second = new EasingDoubleKeyFrame(0.0D, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(CLEAR_STORYBOARD_DURATION / 2.0D)));
                    CubicEase ease = new CubicEase();
                    ease.EasingMode = EasingMode.EaseOut;
                    second.EasingFunction = ease;

                    doubleAnimation.KeyFrames.Add(first);
                    doubleAnimation.KeyFrames.Add(second);
                    Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
                    storyboard.Children.Add(doubleAnimation);
                    element.BeginStoryboard(storyboard);
                }
            }
        }

        /// <summary>
        /// Fades each current child's opacity from 0 to 1 over the full duration. It is called
        /// right after SetItems has rebuilt the children, so it animates the new row.
        /// </summary>
        private void runSetItemsStoryboard()
        {
            foreach (UIElement child in this.Children)
            {
                if (child is FrameworkElement)
                {
                    FrameworkElement element = (FrameworkElement)child;
                    Storyboard storyboard = new Storyboard();
                    DoubleAnimationUsingKeyFrames doubleAnimation = new DoubleAnimationUsingKeyFrames();
                    element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                    EasingDoubleKeyFrame first = new EasingDoubleKeyFrame(0.0D, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0D)));
                    EasingDoubleKeyFrame second = new EasingDoubleKeyFrame(1.0D, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(CLEAR_STORYBOARD_DURATION)));
                    CubicEase ease = new CubicEase();
                    ease.EasingMode = EasingMode.EaseOut;
                    second.EasingFunction = ease;

                    doubleAnimation.KeyFrames.Add(first);
                    doubleAnimation.KeyFrames.Add(second);
                    Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
                    storyboard.Children.Add(doubleAnimation);
                    element.BeginStoryboard(storyboard);
                }
            }
        }

        public void SetItemsAnimation(List<BreadCrumbControlItem> items)
        {
            // With nothing shown there is nothing to fade out, so the new items are set at once
            // and no fade-in runs.
            if (this.Children.Count == 0)
            {
                SetItems(items);
                return;
            }
            runClearStoryboard();

            // A Windows Forms timer raises Tick on the thread that created it, so SetItems and the
            // animation run on the UI thread. The fade-out finishes at 150 ms, so the row stays
            // transparent for the rest of the 300 ms interval.
            var timer = new System.Windows.Forms.Timer();
            timer.Interval = (int)(CLEAR_STORYBOARD_DURATION * 1000);
            timer.Tick += delegate {
                // The timer is stopped first so the swap happens only once.
                timer.Stop();

                SetItems(items);
                runSetItemsStoryboard();
            };
            timer.Start();
        }

        public void SetItems(List<BreadCrumbControlItem> items)
        {
            // Clear also rebuilds the children, so the panel is briefly empty before the items are
            // added again one by one.
            Clear();
            foreach (BreadCrumbControlItem item in items)
            {
                AddItem(item);
            }
        }

        private void updateChildren(double width)
        {
            // BeginInit and EndInit bracket the clear-and-refill, so the panel is updated as one
            // batch.
            BeginInit();
            this.Children.Clear();

            // A fixed 20-unit margin is kept free. For example, width 300 gives 280 available.
            double availableWidth = width - 20.0D;
            double itemsWidth = 0.0D;

            foreach (double d in itemMeasures)
            {
                itemsWidth += d;
            }
            // The work goes on copies so the stored items and widths stay complete for the next
            // rebuild at another width.
            List<BreadCrumbControlItem> itemsList = new List<BreadCrumbControlItem>();
            foreach (BreadCrumbControlItem ii in items)
            {
                itemsList.Add(ii);
            }
            List<double> itemMeasuresList = new List<double>();
            foreach (double d in itemMeasures)
            {
                itemMeasuresList.Add(d);
            }
            bool addedOverflow = false;
            // Worked example: widths [100, 80, 90, 70] give 340 > 280, so the item at index 1 (80)
            // is removed, leaving 260, and the loop stops. The loop ends when the total fits or
            // only two items remain. The two kept are the first and last, even if they are still
            // too wide.
            while (itemsWidth > availableWidth)
            {
                if (itemsList.Count <= 2)
                {
                    break;
                }
                itemsList.RemoveAt(1);
                itemsWidth -= itemMeasuresList[1];
                itemMeasuresList.RemoveAt(1);
                addedOverflow = true;
            }

            // The "..." item is created anew on each rebuild, gets no dropdown, and sits at index
            // 1 where the dropped items were. Its own width is not part of the total checked
            // above.
            if (addedOverflow)
            {
                DefaultBreadCrumbControlItem overflowItem = new DefaultBreadCrumbControlItem(this);
                overflowItem.ItemText = "...";
                overflowItem.DropDownVisible = false;
                itemsList.Insert(1, overflowItem);
            }

            foreach (BreadCrumbControlItem ii in itemsList)
            {
                Children.Add(ii);
            }

            EndInit();
            return;
        }

        private void item_PopulateContextMenu(BreadCrumbControlItem sender, BreadCrumbControlPopulateListArgs e)
        {
            // Passes the item's request on unchanged, with this control as sender. With no
            // subscribers the request is dropped.
            if (PopulateContextMenu != null)
            {
                PopulateContextMenu(this, e);
            }
        }


    }
}
