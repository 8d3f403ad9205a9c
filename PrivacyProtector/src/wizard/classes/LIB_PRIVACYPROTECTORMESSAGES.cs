namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// Result codes of the jobs (negative, like the native library's errors).
    /// </summary>
    public enum LIB_PRIVACYPROTECTORMESSAGES
    {
        LIB_PP_E_USER_ABORTED = -1,
        LIB_PP_E_ENCODER_NOTHING_TO_ENCODE = -300,
        LIB_PP_E_SENDING_MAIL = -301
    }
}
