/*
 * Wizard host contract: help, abort and finish events, the current page with next and previous
 * stepping, optionally animated show and hide for the navigation control and title, and
 * replaceable title and navigation controls.
 */
using System.Windows;
using System.Windows.Controls;
using Common.Wizard.Delegates;
using Common.Wizard.Interfaces;

namespace Common.Wizard.Interfaces{
  public interface IWizard{
    event HelpClickHandler HelpClick;
    event AbortClickHandler AbortClick;
    event RoutedEventHandler FinishClick;
  
    IWizardPage CurrentPage{ get;set; }
    void NextPage();
    void PreviousPage();
  
    void HideNavigationControl(bool animate);
    void ShowNavigationControl(bool animate);
    void HideTitle(bool animate);
    void ShowTitle(bool animate);
    ContentControl Title { get; set; }
    INavigationControl NavigationControl { get; set; }
  }
}
