/*
 * A toggle button whose clicks never flip its checked state. The empty OnToggle override replaces
 * the base toggling, so IsChecked changes only when code or a binding sets it, while a click still
 * raises Click as for any button. Two image dependency properties, both defaulting to null, hold
 * one icon for the normal state and one for the checked state. Nothing in this class reads them,
 * so choosing which icon to show happens outside this class.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace VideoConverter.Controls
{
    /// <summary>
    /// Represents a control similar to the CheckBox/RadioButton controls. This button is used for Main list categories. 
    /// </summary>
    public class ListToggleButton : ToggleButton
    {
        /// <summary>
        /// NormalIcon dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty = DependencyProperty.Register("NormalIcon",
                                                                                                   typeof (ImageSource),
                                                                                                   typeof (
                                                                                                       ListToggleButton),
                                                                                                   new
                                                                                                       PropertyMetadata((object)null));

        /// <summary>
        /// CheckedIcon dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckedIconProperty = DependencyProperty.Register("CheckedIcon",
                                                                                                    typeof (ImageSource),
                                                                                                    typeof (
                                                                                                        ListToggleButton),
                                                                                                    new
                                                                                                        PropertyMetadata((
                                                                                                                         object
                                                                                                                         )
                                                                                                                         null));

        #region Construction
        public ListToggleButton()
        {
            // Set as a local value, which outranks style setters in WPF's value precedence, so
            // every instance shows the hand cursor unless Cursor is set again on that instance.
            this.Cursor = Cursors.Hand;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the normal icon of the button.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Gets or sets the normal icon of the button.")]
        public ImageSource NormalIcon
        {
            // Unboxes whatever the dependency property system holds for NormalIconProperty; it
            // stays null until an image is assigned, because the registered default is null.
            get { return (ImageSource)GetValue(NormalIconProperty); }
            set { SetValue(NormalIconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the checked icon of the button.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Gets or sets the checked icon of the button.")]
        public ImageSource CheckedIcon
        {
            // Same pattern as NormalIcon: the value lives in CheckedIconProperty, and assigning
            // null leaves the button with no checked image.
            get { return (ImageSource)GetValue(CheckedIconProperty); }
            set { SetValue(CheckedIconProperty, value); }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Suppresses the toggling on click.
        /// </summary>
        protected override void OnToggle()
        {
        }
        #endregion
    }

}
