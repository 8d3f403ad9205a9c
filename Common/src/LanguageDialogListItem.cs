/*
 * Wraps one language file as a row of the language list. Display strings and the flag URI are read
 * from the file's LanguageID and names each time they are requested, not stored.
 */
using System;
using Ash_Lang2.Interop;
using LangID2.Interop;

namespace Common
{
    class LanguageDialogListItem
    {
        LanguageFile langFile;
        string skinpathUri;

        public LanguageDialogListItem(LanguageFile langFile, string skinpathUri)
        {
            this.skinpathUri = skinpathUri;
            this.langFile = langFile;
        }

        public Uri LanguageFlagSource { get { return langFile.LanguageID.FlagResourceURI; } }
        public LanguageID LanguageID { get { return langFile.LanguageID; } set { } }
        /// <summary>
        /// Forms the dialog's sort key, e.g. "English - United Kingdom".
        /// </summary>
        public string Language { get { return langFile.LanguageID.EnglishLanguageName + " - " + langFile.LanguageID.EnglishCountryName; } }
        public string NativeName { get { return langFile.NativeName + " - " + langFile.NativeSubName; } }
        public string Comment { get { return langFile.Comment; } }
    }
}
