namespace PrivacyProtector.classes
{
    /// <summary>
    /// The main window as the wizard runners receive it.
    /// </summary>
    public interface IMainWindow
    {
        void HandleMainCommand(MainCommands command);
    }
}
