/*
 * Builds a bar of four buttons in code, with captions looked up through Lang._ by key and English
 * fallback. Each button's Click is re-raised as this control's own event, with the control as
 * sender. Help passes the current HelpTopic instead of the event args. The properties read and
 * write the buttons' enabled state and the back/next captions directly, so a host can adjust them
 * for each page.
 */
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common.Wizard.Delegates;

namespace Common.Wizard
{
    /// <summary>
    /// The wizard's default navigation bar: help on the left; back, next and cancel on the right.
    /// </summary>
    public class DefaultNavigationControl : UserControl, INavigationControl
    {
        private readonly Button helpButton = new Button();
        private readonly Button prevButton = new Button();
        private readonly Button nextButton = new Button();
        private readonly Button abortButton = new Button();

        public event RoutedEventHandler NextClick;
        public event RoutedEventHandler PrevClick;
        public event RoutedEventHandler AbortClick;
        public event HelpClickHandler HelpClick;

        public DefaultNavigationControl()
        {
            helpButton.Content = Lang._("Common.Wizard.DefaultNavigationControl.Help", "Help");
            prevButton.Content = Lang._("Common.Wizard.DefaultNavigationControl.Back", "Back");
            nextButton.Content = Lang._("Common.Wizard.DefaultWizard.NextButton.Next", "Next");
            abortButton.Content = Lang._("Common.Wizard.DefaultNavigationControl.Cancel", "Cancel");

            // HelpTopic is read when the click happens, so a topic set later is the one delivered.
            helpButton.Click += (s, e) => { if (HelpClick != null) HelpClick(this, HelpTopic); };
            prevButton.Click += (s, e) => { if (PrevClick != null) PrevClick(this, e); };
            nextButton.Click += (s, e) => { if (NextClick != null) NextClick(this, e); };
            abortButton.Click += (s, e) => { if (AbortClick != null) AbortClick(this, e); };

            // LastChildFill is off, so the last button added is not stretched over the leftover
            // space.
            var panel = new DockPanel { LastChildFill = false, Margin = new Thickness(5) };
            // DockPanel docks children in the order they are added, and right-docked children
            // stack inward from the right edge. This order therefore shows Help on the left and
            // Back, Next, Cancel on the right, with Cancel outermost.
            foreach (Button button in new[] { helpButton, abortButton, nextButton, prevButton })
            {
                button.MinWidth = 80;
                button.Margin = new Thickness(5, 0, 5, 0);
                DockPanel.SetDock(button, button == helpButton ? Dock.Left : Dock.Right);
                panel.Children.Add(button);
            }
            Content = panel;
        }

        /// <summary>
        /// Null until a host sets it; that null is then passed to HelpClick as is.
        /// </summary>
        public string HelpTopic { get; set; }

        public bool NextButtonEnabled { get { return nextButton.IsEnabled; } set { nextButton.IsEnabled = value; } }
        public bool PreviousButtonEnabled { get { return prevButton.IsEnabled; } set { prevButton.IsEnabled = value; } }
        public bool HelpButtonEnabled { get { return helpButton.IsEnabled; } set { helpButton.IsEnabled = value; } }
        public bool AbortButtonEnabled { get { return abortButton.IsEnabled; } set { abortButton.IsEnabled = value; } }
        /// <summary>
        /// The getters cast Content to string, so they assume the content was only ever set to
        /// text.
        /// </summary>
        public string PreviousButtonText { get { return (string)prevButton.Content; } set { prevButton.Content = value; } }
        public string NextButtonText { get { return (string)nextButton.Content; } set { nextButton.Content = value; } }
    }
}
