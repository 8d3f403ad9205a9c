using Ash_Lang2.Interop;

namespace PrivacyProtector.classes
{
    /// <summary>
    /// One row of the settings page's language list.
    /// </summary>
    public class SettingsPageLanguageItem
    {
        public SettingsPageLanguageItem(LanguageFile language)
        {
            Language = language;
        }

        public LanguageFile Language { get; private set; }

        public string NativeName
        {
            get { return Language.NativeName; }
        }
    }
}
