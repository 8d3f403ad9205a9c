/*
 * Wizard page contract: linked Next and Prev pages, a veto on leaving, enter and leave callbacks,
 * and a help topic.
 */
namespace Common{
  public interface IWizardPage{
    IWizardPage Next { get; set; }
    IWizardPage Prev { get; set; }

    bool CanLeavePage(bool nextPage);
    void OnEnter(bool nextPage);
    void OnEntered(bool nextPage);
    void OnLeave(bool nextPage);
    string HelpTopic { get; }
  }
}
