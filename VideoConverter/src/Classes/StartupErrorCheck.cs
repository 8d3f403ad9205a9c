/*
 * Immutable record of a problem found at startup: its severity plus caption, message and
 * description texts, all set once by the constructor.
 */
namespace VideoConverter.Classes
{
  public class StartupErrorCheck
  {
    public enum StartupErrorType { Warning, Error }
    public StartupErrorType ErrorType { get; private set; }
    public string ErrorDescription { get; private set; }
    public string ErrorCaption { get; private set; }
    public string ErrorMessage { get; private set; }

    public StartupErrorCheck(StartupErrorType errorType, string errorCaption, string errorMessage, string errorDescription)
    {
      ErrorType = errorType;
      ErrorCaption = errorCaption;
      ErrorMessage = errorMessage;
      ErrorDescription = errorDescription;
    }
  }
}
