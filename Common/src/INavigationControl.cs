/*
 * Contract for a wizard navigation bar. It exposes Next, Previous, Abort and Help click events, a
 * help topic, the bar's visibility, an enabled flag for each button and editable captions for the
 * Previous and Next buttons.
 */
using System.Windows;
using Common.Wizard.Delegates;

namespace Common{
  public interface INavigationControl{
    event RoutedEventHandler NextClick;
    event RoutedEventHandler PrevClick;
    event RoutedEventHandler AbortClick;
    event HelpClickHandler HelpClick;

    string HelpTopic { get; set; }

    Visibility Visibility { get; set; }
    bool NextButtonEnabled { get; set; }
    bool PreviousButtonEnabled { get; set; }
    bool HelpButtonEnabled { get; set; }
    bool AbortButtonEnabled { get; set; }
    string PreviousButtonText { get; set;}
    string NextButtonText { get; set; }
  }
}
