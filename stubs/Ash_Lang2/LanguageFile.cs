// Stand-in for Ash_Lang2 (Ash_Lang2.Interop.dll), the language manager: one language file; see README.md.
using System.Globalization;
using LangID2.Interop;

namespace Ash_Lang2.Interop
{
    public class LanguageFile
    {
        public LanguageFile(LanguageID languageID)
        {
            LanguageID = languageID;
            NativeName = languageID.FullID;
            NativeSubName = "";
            Comment = "";
            if (!languageID.IsOk)
                return;
            CultureInfo culture = CultureInfo.GetCultureInfo(languageID.FullID);
            NativeName = (culture.IsNeutralCulture ? culture : culture.Parent).NativeName;
            if (!culture.IsNeutralCulture)
                NativeSubName = new RegionInfo(culture.Name).NativeName;
        }

        public LanguageID LanguageID { get; private set; }
        public string NativeName { get; private set; }
        public string NativeSubName { get; private set; }
        public string Comment { get; private set; }
    }
}
