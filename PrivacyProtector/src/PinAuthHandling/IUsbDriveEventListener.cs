namespace PrivacyProtector.PinAuthHandling
{
    /// <summary>
    /// Told when a property of a drive changed that decides whether it holds a key file.
    /// </summary>
    public interface IUsbDriveEventListener
    {
        void onStateChanged(string sDriveLetter);
    }
}
