namespace PrivacyProtector.classes
{
    /// <summary>
    /// Commands of the main window: the tool menu items, the start page tiles, the jump-list tasks
    /// ("-startModule &lt;name&gt;") and the weekly scan start. Menu icons are named after them
    /// ("&lt;name&gt;_normal.png").
    /// </summary>
    public enum MainCommands
    {
        none,
        main_none = none,
        NONE = none,
        main_weeklySecurityScan,
        menu_startpage,
        menu_encrypt,
        menu_encrypttodisc,
        menu_encryptmail,
        menu_decrypt,
        menu_deletefile,
        menu_createpwdisc,
        menu_cleansystem,
        menu_settings,
        menu_service,
        menu_sendProblemReport
    }
}
