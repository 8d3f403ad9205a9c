/*
 * Defines ten status kinds, numbered 0 through 9.
 */
namespace PrivacyProtector.Interop.classes
{
    /// <summary>
    /// Values are set explicitly, so reordering members keeps each number unchanged.
    /// </summary>
    public enum Statustype
    {
        st_DoProgress = 0,
        st_BeginAction = 1,
        st_EndAction = 2,
        st_ChangeActionText = 3,
        st_SkippedActions = 4,
        st_GetCancel = 5,
        st_InitializeEncoder = 6,
        st_FinishedEncoder = 7,
        st_StartMail = 8,
        st_FinishedMail = 9
    } ;
}
