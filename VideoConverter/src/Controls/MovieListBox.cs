/*
 * Extends the WPF ListBox with two drag-and-drop behaviours: moving its own items to a new
 * position, and accepting dropped files or folders, which it reports through the bubbling
 * OnFileDrop routed event. A reorder starts in the preview mouse handlers. A left press records
 * the start point and the pressed MovieListBoxItem container, and moving past the system drag
 * distance starts DoDragDrop with that container under a private data format. While the drag runs,
 * the drag-enter and drag-over handlers flag the container under the cursor and its drop position,
 * preview drag-over scrolls near the edges, and OnDrop moves the item inside ItemsSource. The
 * handlers share four drag fields, which EndDragMode resets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using VideoConverter.Classes;

namespace VideoConverter.Controls
{
    /// <summary>
    /// Items are wrapped in MovieListBoxItem containers. During a reorder drag this class sets
    /// their IsBeingDragged, IsUnderDragCursor and ItemDropPosition properties, which drive the
    /// containers' visual states.
    /// </summary>
    public class MovieListBox : System.Windows.Controls.ListBox
    {
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                  public declarations                                               //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region public declarations

        public delegate void FileDropHandler(object sender, FileDropRoutedEventArgs e);

        #endregion //public declarations

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                  private declarations                                              //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region private declarations

        private MovieListBoxItem m_draggedItem;
        /// <summary>
        /// Index in Items of the dragged item, taken once the drag threshold is passed. -1 means no
        /// drag is active or the index is unknown, and UpdateHoveredItemOnDragMode then assigns no
        /// drop position.
        /// </summary>
        private int m_draggedItemIndex = -1;
        /// <summary>
        /// Container currently under the drag cursor. It is kept so the previous one can be
        /// unflagged when the cursor reaches another item, and EndDragMode clears it.
        /// </summary>
        private MovieListBoxItem m_dragHoveredItem;
        /// <summary>
        /// Position, relative to this list, of the left press that may start a drag.
        /// OnPreviewMouseMove measures the pointer's movement from this point.
        /// </summary>
        private Point m_dragStartPoint;

        #endregion //private declarations

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                      constructor                                                   //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region constructor

        public MovieListBox()
        {
            // With Recycling, containers scrolled out of view are reused for other data items
            // instead of being discarded.
            VirtualizingStackPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);

            // A default container style is built only when none exists yet. A style assigned
            // afterwards, for example from XAML, is applied after the constructor and replaces
            // this one.
            if (ItemContainerStyle == null)
            {
                var style = new Style();
                // The template targets MovieListBoxItem and consists only of a ContentPresenter,
                // so each item shows just its content, without the default ListBoxItem border or
                // selection background.
                var template = new ControlTemplate(typeof(MovieListBoxItem));
                template.VisualTree = new FrameworkElementFactory(typeof(ContentPresenter));

                var setter = new Setter(Control.TemplateProperty, template);
                style.Setters.Add(setter);

                ItemContainerStyle = style;
            }

            // Reordering needs drop events on the list itself, so AllowDrop is forced on when
            // AllowReorder is already true. AllowReorder defaults to false, so at construction
            // this normally leaves AllowDrop unchanged.
            AllowDrop |= AllowReorder;
        }

        #endregion //constructor

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                      public overrides                                               //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region public overrides

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated container is a MovieListBoxItem. The drag code depends on this when
            // it searches hit-tested elements for a MovieListBoxItem ancestor.
            return new MovieListBoxItem();
        }

        #endregion //public overrides

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                          attached events                                           //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region attached events

        public event MovieListBox.FileDropHandler OnFileDrop
        {
            // Handlers are stored on the routed event OnFileDropEvent, so they can also be
            // attached on an ancestor element that receives the bubbling event.
            add { AddHandler(OnFileDropEvent, value); }
            remove { RemoveHandler(OnFileDropEvent, value); }
        }

        #endregion //attached events

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                      public properties                                             //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region public properties

        protected static void OnAllowReorderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MovieListBox)d).AllowReorder = (bool)e.NewValue;
        }

        /// <summary>
        /// Values set from XAML, styles or bindings reach this setter through
        /// OnAllowReorderPropertyChanged, so AllowDrop is updated in every case. Setting the same
        /// value again inside the callback raises no further change. Clearing AllowReorder does not
        /// switch AllowDrop off.
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Gets or sets a value that indicates whether list items can be reordered by Drap&Drop or not.")]
        public bool AllowReorder
        {
            get { return (bool)GetValue(AllowReorderProperty); }
            set
            {
                SetValue(AllowReorderProperty, value);
                AllowDrop |= value;
            }
        }

        /// <summary>
        /// Routes changes made by XAML, styles or bindings through the AllowFileDrop setter, so
        /// those changes also turn AllowDrop on.
        /// </summary>
        public static void OnAllowFileDropPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MovieListBox)d).AllowFileDrop = (bool)e.NewValue;
        }

        /// <summary>
        /// Gates file drops only. When false, file drags get no drop effect and OnDrop raises no
        /// event, but AllowDrop stays on once it has been enabled.
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Gets or sets a value that indicates whether files or folders can be dropped to the list (OnFileDrop events are fired) or not.")]
        public bool AllowFileDrop
        {
            get { return (bool)this.GetValue(AllowFileDropProperty); }
            set
            {
                SetValue(AllowFileDropProperty, value);
                AllowDrop |= value;
            }
        }

        /// <summary>
        /// Hides UIElement.AllowDrop, and both accessors treat AllowReorder as forcing true. For
        /// example, with AllowReorder true, setting AllowDrop to false still leaves base.AllowDrop
        /// true. Code that holds this list as a UIElement or ListBox reaches the base property
        /// instead.
        /// </summary>
        public new bool AllowDrop
        {
            get { return base.AllowDrop || this.AllowReorder; }
            set { base.AllowDrop = value || this.AllowReorder; }
        }

        #endregion //public properties

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                          property declarations                                     //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region property declarations

        private static readonly string REORDER_FORMAT_MARKER = "TrackListView.Reorder";

        /// <summary>
        /// The item template's buttons send these with the MovieItem as parameter; they are the
        /// list commands of CustomCommands.
        /// </summary>
        public static readonly RoutedUICommand DeleteCommand = CustomCommands.ContentPage_DeleteItemClicked;
        public static readonly RoutedUICommand PlayMovieCommand = CustomCommands.ContentPage_PlayMovieClicked;
        public static readonly RoutedUICommand MovieSettingsCommand = CustomCommands.ContentPage_SettingsItemClicked;

        /// <summary>
        /// Bubble routing lets a window or another ancestor handle file drops from this list. The
        /// event is raised only from OnDrop.
        /// </summary>
        public static readonly RoutedEvent OnFileDropEvent = EventManager.RegisterRoutedEvent("OnFileDrop", RoutingStrategy.Bubble, typeof(MovieListBox.FileDropHandler), typeof(MovieListBox));

        /// <summary>
        /// Carries the paths read from a drop's DataFormats.FileDrop data. OnDrop raises it only
        /// with a non-null, non-empty array.
        /// </summary>
        public class FileDropRoutedEventArgs : RoutedEventArgs
        {
            public FileDropRoutedEventArgs(RoutedEvent routedEvent, string[] aDroppedPaths)
                : base(routedEvent)
            {
                DroppedPaths = aDroppedPaths;
            }

            public FileDropRoutedEventArgs(RoutedEvent routedEvent, object source, string[] aDroppedPaths)
                : base(routedEvent, source)
            {
                DroppedPaths = aDroppedPaths;
            }

            public string[] DroppedPaths { get; set; }
        }

        public static readonly DependencyProperty AllowReorderProperty =
            DependencyProperty.Register("AllowReorder",
            typeof(bool),
            typeof(MovieListBox),
            new PropertyMetadata(false, OnAllowReorderPropertyChanged));

        public static readonly DependencyProperty AllowFileDropProperty =
            DependencyProperty.Register("AllowFileDrop",
            typeof(bool),
            typeof(MovieListBox),
            new PropertyMetadata(false, OnAllowFileDropPropertyChanged));

        #endregion //property declarations

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                          drag'n'drop - overrides                                   //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region drag'n'drop - overrides

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A left press starts tracking a possible drag only when reordering is on and neither
            // Shift nor Ctrl is held, so Shift and Ctrl clicks only select. In every other case,
            // leftover drag state is cleared.
            if (!AllowReorder || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                EndDragMode();
            }
            else
            {
                m_dragStartPoint = e.GetPosition(this);
                // Walks up from the clicked element to its MovieListBoxItem container. If the
                // press lands outside every item the result is null, and OnPreviewMouseMove then
                // does nothing.
                m_draggedItem = Utils.FindAncestor<MovieListBoxItem>((DependencyObject)e.OriginalSource, false);
            }

            OnMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (m_draggedItem != null)
            {
                // A drag needs the left button to stay down. If the button was released without
                // this list seeing it, the tracked press is discarded.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    EndDragMode();
                }
                else
                {
                    var dragCurPos = e.GetPosition(this);
                    // The drag starts only once the pointer moves farther than the system minimum
                    // drag distance on either axis. For example, with a minimum of 4, a press at
                    // (10,10) followed by a move to (10,15) gives a delta of (0,-5), which starts
                    // the drag.
                    var dragDelta = m_dragStartPoint - dragCurPos;
                    if (Math.Abs(dragDelta.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance
                        || Math.Abs(dragDelta.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance)
                    {
                        if (m_draggedItem != null)
                        {
                            m_draggedItem.IsBeingDragged = true;
                            // The index is captured here, before any item moves.
                            // UpdateHoveredItemOnDragMode compares hovered indexes against it to
                            // choose Before or After.
                            m_draggedItemIndex = GetIndexOfItem(m_draggedItem);
                        }

                        // The container itself is the payload, stored under the private reorder
                        // format, so OnDrop can recognise reorder drags and find the item's
                        // starting position.
                        var data = new DataObject(REORDER_FORMAT_MARKER, m_draggedItem);
                        // DoDragDrop blocks until the drop completes or is cancelled, and the
                        // DragEnter, DragOver and Drop overrides run during this call.
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

                        e.Handled = true;

                        // capture the mouse until the DoDragDrop operation is completed
                        CaptureMouse();
                    }
                }
            }

            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Releasing the button ends any pending or finished drag and clears all item flags
            // before the ListBox processes the release.
            EndDragMode();
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Reorder drags are marked handled here so base handling does not act on them. Their
            // effect is set to None when reordering is off.
            if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                e.Handled = true;
                if (!this.AllowReorder)
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    // Highlights the item under the cursor as soon as the drag enters the list.
                    UpdateHoveredItemOnDragMode(e.GetPosition(this));
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // A file drag keeps the effect already set unless AllowFileDrop is false. Data in
                // any other format goes to the base handler.
                e.Handled = true;
                if (!this.AllowFileDrop)
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
                base.OnDragEnter(e);
        }

        /// <summary>
        /// Scrolls one line while a reorder drag is inside a band at the top or bottom of the list.
        /// The band is 10% of the dragged item's height: 40-pixel items give a 4-pixel band, so y
        /// below 4 scrolls up and y above ActualHeight minus 4 scrolls down. This repeats on every
        /// drag-over event, so holding the cursor in the band keeps scrolling.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                if (m_draggedItem != null)
                {
                    double y = e.GetPosition(this).Y;
                    double scrollBand = m_draggedItem.ActualHeight * 0.1;
                    if (y < scrollBand)
                    {
                        // Executing the command on the dragged container lets it route up to the
                        // enclosing ScrollViewer, which handles the scroll bar line commands.
                        ScrollBar.LineUpCommand.Execute(null, m_draggedItem);
                    }
                    else if (y > this.ActualHeight - scrollBand)
                    {
                        ScrollBar.LineDownCommand.Execute(null, m_draggedItem);
                    }
                }
            }
            base.OnPreviewDragOver(e);
        }

        /// <summary>
        /// Repeats the DragEnter checks on every move, so the hovered-item highlight and the drop
        /// position follow the cursor.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                e.Handled = true;
                if (!this.AllowReorder)
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    UpdateHoveredItemOnDragMode(e.GetPosition(this));
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
                if (!this.AllowFileDrop)
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
                base.OnDragOver(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // A reorder drop is handled only when AllowReorder is true. Otherwise, or when the
            // item would land on its own index, execution falls through to the file-drop check and
            // the base handler.
            if (AllowReorder && e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                // If the payload is not a MovieListBoxItem, the drop ends here and the event stays
                // unhandled.
                MovieListBoxItem droppedData = e.Data.GetData(REORDER_FORMAT_MARKER) as MovieListBoxItem;
                if (droppedData == null)
                {
                    return;
                }

                // The target is the container under the drop point; bReturnTopMost is passed as
                // true to the ancestor search.
                MovieListBoxItem target = GetItemAtPosition(e.GetPosition(this), true);

                // check whether the dropped item belongs to this list
                if (!Object.Equals(this, Utils.FindAncestor<MovieListBox>(droppedData, false)))
                {
                    return;
                }

                // Both indexes refer to the data items behind the containers. A drop on empty
                // space gives targetIdx -1, which is mapped to the last index: with 5 items,
                // dropping index 1 below them moves it to index 4. An empty list leaves nothing to
                // move.
                int removeIdx = this.GetIndexOfItem(droppedData);
                int targetIdx = this.GetIndexOfItem(target);
                if (targetIdx < 0)
                {
                    targetIdx = this.Items.Count - 1;
                    if (targetIdx < 0)
                    {
                        return;
                    }
                }

                if (removeIdx != targetIdx)
                {
                    // Move is looked up by name on the runtime type of ItemsSource and called with
                    // (old index, new index), the signature of ObservableCollection<T>.Move. The
                    // list then updates from the collection's change notifications.
                    this.ItemsSource.GetType().GetMethod("Move").Invoke(this.ItemsSource, new object[] { removeIdx, targetIdx });

                    e.Handled = true;
                    return;
                }
            }

            // File drops are marked handled even when AllowFileDrop is false.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
                if (!AllowFileDrop)
                {
                    return;
                }

                // The FileDrop data is expected to be a string array of paths. Any other type, or
                // an empty array, raises no event.
                string[] FoundPaths = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (FoundPaths == null || FoundPaths.Length <= 0)
                {
                    return;
                }

                RaiseEvent(new MovieListBox.FileDropRoutedEventArgs(MovieListBox.OnFileDropEvent, FoundPaths));
            }

            base.OnDrop(e);
        }

        #endregion //drag'n'drop - overrides

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //                                                          drag'n'drop helper methods                                //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region drag'n'drop helper methods

        private void UpdateHoveredItemOnDragMode(Point posInsideListView)
        {
            // Keeps at most one container flagged as under the drag cursor. The new one is flagged
            // first and the previous one cleared afterwards, and nothing changes while the cursor
            // stays on the same item.
            MovieListBoxItem newHoveredItem = GetItemAtPosition(posInsideListView);
            if (Object.Equals(newHoveredItem, this.m_dragHoveredItem))
            {
                // same item (do nothing)
                return;
            }

            if (newHoveredItem != null)
            {
                // new item is hovered
                if (!newHoveredItem.IsUnderDragCursor)
                {
                    newHoveredItem.IsUnderDragCursor = true;
                }

                // The dragged item itself gets no drop position. Other items get Before when they
                // sit above the dragged item's starting index and After when below it: dragging
                // index 3 over index 1 gives Before, and over index 5 gives After. If either index
                // is unknown, the position stays None.
                if (!Object.Equals(newHoveredItem, m_draggedItem))
                {
                    int newHoveredIdx = GetIndexOfItem(newHoveredItem);
                    MovieListBoxItem.ItemDropPositions dropPosition = MovieListBoxItem.ItemDropPositions.None;
                    if (m_draggedItemIndex >= 0 && newHoveredIdx >= 0)
                    {
                        if (newHoveredIdx < m_draggedItemIndex)
                        {
                            // dragged item is after new item -> the dragged item will be moved to before the new hovered item
                            dropPosition = MovieListBoxItem.ItemDropPositions.Before;
                        }
                        else if (newHoveredIdx > m_draggedItemIndex)
                        {
                            // dragged item is before new item -> the dragged item will be moved to after the new hovered item
                            dropPosition = MovieListBoxItem.ItemDropPositions.After;
                        }
                    }

                    if (!Object.Equals(dropPosition, newHoveredItem.ItemDropPosition))
                    {
                        newHoveredItem.ItemDropPosition = dropPosition;
                    }
                }
            }

            // The previous item is reset only if it is still flagged, and its drop position is
            // cleared so no marker stays behind.
            if (m_dragHoveredItem != null && m_dragHoveredItem.IsUnderDragCursor)
            {
                // hoved item is not anymore hovered
                m_dragHoveredItem.IsUnderDragCursor = false;
                m_dragHoveredItem.ItemDropPosition = MovieListBoxItem.ItemDropPositions.None;
            }

            m_dragHoveredItem = newHoveredItem;
        }

        /// <summary>
        /// Resets every piece of drag state. It runs on each left press that does not start
        /// tracking, on button release, and when the mouse moves with the button up.
        /// </summary>
        private void EndDragMode()
        {
            // first release mouse (and THEN make the template changes [Mouse.MouseOver=false] !)
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }

            if (m_draggedItem != null)
            {
                // Clearing IsBeingDragged before IsUnderDragCursor matters when the dragged item
                // is also the hovered one: it moves first to MouseOverOnDrag, then below to
                // NotDragged.
                m_draggedItem.IsBeingDragged = false;
            }
            m_draggedItem = null;
            m_draggedItemIndex = -1;

            if (m_dragHoveredItem != null)
            {
                m_dragHoveredItem.IsUnderDragCursor = false;
                m_dragHoveredItem.ItemDropPosition = MovieListBoxItem.ItemDropPositions.None;
            }
            m_dragHoveredItem = null;
        }

        /// <summary>
        /// Maps a container to the position of its data item in Items. It returns -1 for null, and
        /// when neither the element nor an enclosing MovieListBoxItem is a container generated by
        /// this list.
        /// </summary>
        public int GetIndexOfItem(MovieListBoxItem item)
        {
            if (item == null)
            {
                return -1;
            }

            // ItemFromContainer returns DependencyProperty.UnsetValue for elements this list did
            // not generate. In that case the search continues from the element's visual parent.
            object itemValue = this.ItemContainerGenerator.ItemFromContainer(item);
            if (itemValue == null || itemValue == DependencyProperty.UnsetValue)
            {
                MovieListBoxItem parentContainer = Utils.FindAncestor<MovieListBoxItem>(VisualTreeHelper.GetParent(item), true);
                if (parentContainer != null)
                {
                    itemValue = this.ItemContainerGenerator.ItemFromContainer(parentContainer);
                }
            }

            if (itemValue == null || itemValue == DependencyProperty.UnsetValue)
            {
                return -1;
            }
            return this.Items.IndexOf(itemValue);
        }

        /// <summary>
        /// Hit-tests the point relative to this list and passes the hit element to
        /// Utils.FindAncestor to get its MovieListBoxItem. If nothing is hit, the point is treated
        /// as a screen point, converted with PointFromScreen and tested again. Returns null when
        /// neither test hits an element.
        /// </summary>
        public MovieListBoxItem GetItemAtPosition(Point point, bool bReturnTopMost = false)
        {
            UIElement obj = InputHitTest(point) as UIElement;

            if (obj == null)
            {
                obj = InputHitTest(this.PointFromScreen(point)) as UIElement;
            }

            if (obj == null)
            {
                return null;
            }

            return Utils.FindAncestor<MovieListBoxItem>(obj, bReturnTopMost);
        }

        #endregion //drag'n'drop helper methods
    }
}
