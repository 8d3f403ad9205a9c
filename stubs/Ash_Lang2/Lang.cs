// Stand-in for Ash_Lang2 (Ash_Lang2.Interop.dll), the language manager: text lookup; see README.md.
using System.Windows;

namespace Ash_Lang2.Interop
{
    public static class Lang
    {
        /// <summary>the text of key in the current language, else defaultText</summary>
        public static string _(string key, string defaultText)
        {
            return AshLangManager.Lookup(key) ?? defaultText;
        }

        /// <summary>the text of key, kept up to date in target's property when the language changes</summary>
        public static TranslationObject _to(string key, string defaultText, DependencyObject target, DependencyProperty property)
        {
            return new TranslationObject(key, defaultText, target, property);
        }
    }
}
