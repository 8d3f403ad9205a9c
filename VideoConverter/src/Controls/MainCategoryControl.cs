/*
 * A button that carries three extra values for a main category entry: a description text, the
 * image shown on the button, and a background image meant for the main window. All three are WPF
 * dependency properties, so they can be set from markup, styled and bound. This class only stores
 * them and does not draw or apply any of them itself. Construction turns off tooltips for the
 * control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VideoConverter.Controls
{
    /// <summary>
    /// Represents a Main category item
    /// </summary>
    public class MainCategoryControl : System.Windows.Controls.Button
    {
        /// <summary>
        /// Description dependency property.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description",
                                                                                                    typeof (string),
                                                                                                    typeof (
                                                                                                        MainCategoryControl
                                                                                                        ),
                                                                                                    new
                                                                                                        PropertyMetadata((
                                                                                                                         object
                                                                                                                         )
                                                                                                                         string
                                                                                                                             .Empty));

        /// <summary>
        /// MainImage dependency property.
        /// </summary>
        public static readonly DependencyProperty MainImageProperty = DependencyProperty.Register("MainImage",
                                                                                                  typeof (ImageSource),
                                                                                                  typeof (
                                                                                                      MainCategoryControl)
                                                                                                  ,
                                                                                                  new
                                                                                                      PropertyMetadata((
                                                                                                                       object
                                                                                                                       )
                                                                                                                       null));

        /// <summary>
        /// MainWindowBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty MainWindowBackgroundProperty =
            DependencyProperty.Register("MainWindowBackground", typeof (ImageSource), typeof (MainCategoryControl),
                                        new PropertyMetadata((object) null));

        #region Construction
        /// <summary>
        /// Constructor to disable tooltip
        /// </summary>
        public MainCategoryControl()
        {
            // Sets the ToolTipService.IsEnabled attached property on this instance, so a ToolTip
            // assigned to the control is not shown; setting the attached property back to true on
            // an instance restores it.
            ToolTipService.SetIsEnabled(this, false);
        }
        #endregion

        #region Public Properties/Methods

        /// <summary>
        /// Gets or sets main description.
        /// </summary>
        [System.ComponentModel.Category("Common Properties")]
        [System.ComponentModel.Description("Gets or sets main description.")]
        public object Description
        {
            // The getter casts to string because DescriptionProperty is registered with type
            // string and a default of string.Empty, so an unset Description reads as an empty
            // string rather than null.
            get { return (string)GetValue(DescriptionProperty); }
            // Although the property is typed object, SetValue checks values against the registered
            // type string, so assigning any non-string object other than null throws
            // ArgumentException; pass text only.
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the image of the button.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the image of the button.")]
        public ImageSource MainImage
        {
            // Null by default; the cast succeeds for null and for any ImageSource, the only values
            // SetValue accepts for this property.
            get { return (ImageSource)GetValue(MainImageProperty); }
            set { SetValue(MainImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background image of the button sets to the main window when becomes active.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the background image of the button sets to the main window when becomes active.")]
        public ImageSource MainWindowBackground
        {
            // Holds an image for the main window's background; this class never reads it, so
            // storing a value here changes no window by itself.
            get { return (ImageSource)GetValue(MainWindowBackgroundProperty); }
            set { SetValue(MainWindowBackgroundProperty, value); }
        }
        #endregion
    }
}
