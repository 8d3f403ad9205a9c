/*
 * Provides the container that MovieListBox generates for each list entry, and shows that entry's
 * drag-and-drop feedback through visual states. Three properties, set by MovieListBox during a
 * reorder drag, switch the template between the DraggingStates group (NotDragged, MouseOverOnDrag,
 * Dragged) and the ItemDropPosition group (DropNoWhere, DropBefore, DropAfter). When the template
 * contains a PART_ReorderMark button, its visibility is bound to the owning list's AllowReorder.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VideoConverter.Controls
{
    /// <summary>
    /// The states and parts listed here are what a template for this item can define. The property
    /// setters below switch the states by name.
    /// </summary>
    [TemplateVisualState(GroupName = "DraggingStates", Name = "NotDragged")]
    [TemplateVisualState(GroupName = "DraggingStates", Name = "MouseOverOnDrag")]
    [TemplateVisualState(GroupName = "DraggingStates", Name = "Dragged")]
    [TemplateVisualState(GroupName = "ItemDropPosition", Name = "DropNoWhere")]
    [TemplateVisualState(GroupName = "ItemDropPosition", Name = "DropBefore")]
    [TemplateVisualState(GroupName = "ItemDropPosition", Name = "DropAfter")]
    [TemplatePart(Name = "PART_DeleteButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_SettingsButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_SettingsButtonModified", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_PlayButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_ReorderMark", Type = typeof(ButtonBase))]
    public class MovieListBoxItem : ListBoxItem
    {
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                          public declarations                                       //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region public declarations

        public enum ItemDropPositions
        {
            /// <summary>
            /// No marker. This is the value once the cursor has left the item or the drag has
            /// ended.
            /// </summary>
            None,
            /// <summary>
            /// The dragged item would be placed before this one, because this item sits above the
            /// dragged item's starting index.
            /// </summary>
            Before,
            /// <summary>
            /// The dragged item would be placed after this one, because this item sits below the
            /// dragged item's starting index.
            /// </summary>
            After
        }

        #endregion //public declarations

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                          constructor                                               //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region constructor

        static MovieListBoxItem()
        {
            // Points the default style key at this type, so a theme style keyed by
            // MovieListBoxItem is looked up instead of the ListBoxItem style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MovieListBoxItem), new FrameworkPropertyMetadata(typeof(MovieListBoxItem)));
        }

        public MovieListBoxItem()
        {
        }

        ~MovieListBoxItem()
        {
        }

        #endregion //constructor

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                          public overrides                                          //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region public overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.Template == null)
            {
                return;
            }

            // The reorder mark starts hidden and is then bound to AllowReorder on the nearest
            // MovieListBox ancestor. FallbackValue keeps it hidden while no such ancestor is
            // found, for example before the item has joined the list's tree.
            ButtonBase ReorderButton = this.Template.FindName("PART_ReorderMark", this) as ButtonBase;
            if (ReorderButton != null)
            {
                ReorderButton.Visibility = Visibility.Hidden;

                System.Windows.Data.Binding binding = new System.Windows.Data.Binding("AllowReorder");
                binding.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor);
                binding.RelativeSource.AncestorType = typeof(VideoConverter.Controls.MovieListBox);
                // BooleanToVisibilityConverter maps false to Collapsed, so with reordering off the
                // mark takes no layout space, whereas the fallback only hides it.
                binding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
                binding.FallbackValue = Visibility.Hidden;
                ReorderButton.SetBinding(ButtonBase.VisibilityProperty, binding);
            }
        }

        #endregion //public overrides

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                          dependency properties                                     //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region dependency properties

        public static readonly DependencyProperty IsBeingDraggedProperty = DependencyProperty.RegisterAttached("IsBeingDragged", typeof(bool), typeof(MovieListBoxItem), new UIPropertyMetadata(false));

        /// <summary>
        /// IsBeingDragged takes priority over IsUnderDragCursor. While true, the item shows
        /// Dragged; when reset, it shows MouseOverOnDrag if still hovered and NotDragged otherwise.
        /// States change only when the value is set through this CLR setter, because SetValue or a
        /// binding changes the value without switching state.
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Gets or sets a value that indicates whether the list item is currently dragged or not.")]
        public bool IsBeingDragged
        {
            get { return (bool)GetValue(IsBeingDraggedProperty); }
            set
            {
                SetValue(IsBeingDraggedProperty, value);
                if (value)
                {
                    VisualStateManager.GoToState(this, "Dragged", true);
                }
                else if (IsUnderDragCursor)
                {
                    VisualStateManager.GoToState(this, "MouseOverOnDrag", true);
                }
                else
                {
                    VisualStateManager.GoToState(this, "NotDragged", true);
                }
            }
        }

        public static readonly DependencyProperty IsUnderDragCursorProperty = DependencyProperty.RegisterAttached("IsUnderDragCursor", typeof(bool), typeof(MovieListBoxItem), new UIPropertyMetadata(false));

        /// <summary>
        /// Switches the DraggingStates group only when this item is not the one being dragged, so
        /// the dragged item keeps showing Dragged while the cursor is over it.
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Gets or sets a value that indicates whether the list item is currently hovered (while another item is dragged) or not.")]
        public bool IsUnderDragCursor
        {
            get { return (bool)GetValue(IsUnderDragCursorProperty); }
            set
            {
                SetValue(IsUnderDragCursorProperty, value);
                if (!IsBeingDragged)
                {
                    if (value)
                    {
                        VisualStateManager.GoToState(this, "MouseOverOnDrag", true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "NotDragged", true);
                    }
                }
            }
        }

        public static readonly DependencyProperty ItemDropPositionProperty = DependencyProperty.RegisterAttached("ItemDropPosition", typeof(ItemDropPositions), typeof(MovieListBoxItem), new UIPropertyMetadata(ItemDropPositions.None));

        /// <summary>
        /// The dragged item never shows drop markers, and for other items None maps to DropNoWhere.
        /// This state is not refreshed when IsBeingDragged changes later; only setting this
        /// property again updates it.
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Gets or sets a value that indicates where the currently dragged item would be inserted on dropping.")]
        public ItemDropPositions ItemDropPosition
        {
            get { return (ItemDropPositions)GetValue(ItemDropPositionProperty); }
            set
            {
                SetValue(ItemDropPositionProperty, value);
                if (!IsBeingDragged)
                {
                    if (value == ItemDropPositions.Before)
                    {
                        VisualStateManager.GoToState(this, "DropBefore", true);
                    }
                    else if (value == ItemDropPositions.After)
                    {
                        VisualStateManager.GoToState(this, "DropAfter", true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "DropNoWhere", true);
                    }
                }
            }
        }

        #endregion //dependency properties
    }
}
