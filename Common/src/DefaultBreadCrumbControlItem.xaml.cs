/*
 * Supplies the standard breadcrumb item, built from XAML parts: a text block, an icon and a
 * dropdown image. Two style dependency properties push their values straight onto the text and the
 * dropdown image. ItemText, ItemIcon and DropDownVisible are thin wrappers over those elements'
 * properties. Pressing the dropdown sets the "OnClick" visual state, makes sure a menu with a
 * Closed handler exists, and lets the base class populate and open it. Closing the menu or
 * releasing the mouse returns the item to "OnReleaseClick".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Common
{
    public partial class DefaultBreadCrumbControlItem : BreadCrumbControlItem
    {
        #region StyleProperties

        /// <summary>
        /// The change callback copies the style onto mainText, so setting TextStyle in XAML or code
        /// restyles the label directly.
        /// </summary>
        public static readonly DependencyProperty TextStyleProperty =
            DependencyProperty.Register("TextStyle",
            typeof(Style), typeof(DefaultBreadCrumbControlItem),
            new PropertyMetadata((Style)null, OnButtonTextStyleChanged));

        public static void OnButtonTextStyleChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered only for this type.
            var control = (DefaultBreadCrumbControlItem)d;
            control.mainText.Style = (Style)e.NewValue;
        }

        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }

        /// <summary>
        /// Works like TextStyle, but targets the dropdown image.
        /// </summary>
        public static readonly DependencyProperty DropdownStyleProperty =
            DependencyProperty.Register("DropdownStyle",
            typeof(Style), typeof(DefaultBreadCrumbControlItem),
            new PropertyMetadata((Style)null, OnDropDownStylePropertyChanged));

        public static void OnDropDownStylePropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var control = (DefaultBreadCrumbControlItem)d;
            control.dropDownImage.Style = (Style)e.NewValue;
        }

        public Style DropdownStyle
        {
            get { return (Style)GetValue(DropdownStyleProperty); }
            set { SetValue(DropdownStyleProperty, value); }
        }

        public object UserData { get; set; }

        #endregion
        
        public DefaultBreadCrumbControlItem(BreadCrumbControl parent)
            : base(parent)
        {
            InitializeComponent();
            
            // The base class replaces or clears ContextMenu, so this Closed handler is attached
            // here and again in dropDownImage_MouseDown to the menu made after a close.
            if (this.ContextMenu == null) this.ContextMenu = new ContextMenu();
            this.ContextMenu.Closed += new RoutedEventHandler(ContextMenu_Closed);

            // Setting a null icon at start collapses the icon element, so an item without an icon
            // takes no space for one.
            this.ItemIcon = null;
        }

        public bool DropDownVisible
        {
            get
            {
                // Returns true only for Visible; Hidden and Collapsed both read as false.
                return this.dropDownImage.Visibility == Visibility.Visible;
            }

            set
            {
                if (value == true)
                {
                    this.dropDownImage.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden, not Collapsed, keeps the dropdown's space in the layout, so hiding
                    // it does not shift the item's width.
                    this.dropDownImage.Visibility = Visibility.Hidden;
                }
            }
        }

        public string ItemText
        {
            get { return this.mainText.Text; }
            set { this.mainText.Text = value; }
        }

        public ImageSource ItemIcon
        {
            get
            {
                return this.mainIcon.Source;
            }
            set
            {
                this.mainIcon.Source = value;
                if (value == null)
                {
                    // Collapsed frees the icon's layout space, unlike the dropdown's Hidden.
                    this.mainIcon.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.mainIcon.Visibility = Visibility.Visible;
                }
            }
        }

        private void dropDownImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(this, "OnClick", true);
            // A close clears the menu, so it is null on every press after the first one.
            if (this.ContextMenu == null)
            {
                this.ContextMenu = new ContextMenu();
                this.ContextMenu.Closed += new RoutedEventHandler(ContextMenu_Closed);
            }
            // The base class clears the menu, asks subscribers for entries and opens it only if
            // any were added.
            fireOnContextMenu();
        }

        private void ContextMenu_Closed(Object sender, RoutedEventArgs e)
        {
            // After each close the menu is dropped; the next opening makes a fresh one with this
            // handler.
            ClearContextMenu();
            VisualStateManager.GoToState(this, "OnReleaseClick", true);
        }

        private void dropDownImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // An empty menu never opens, so Closed never fires; MouseUp is what resets the visual
            // state in that case.
            VisualStateManager.GoToState(this, "OnReleaseClick", true);
        }

        private void dropDownImage_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
    }
}
