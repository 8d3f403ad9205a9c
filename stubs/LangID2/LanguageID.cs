// Stand-in for LangID2 (LangID2.Interop.dll), the language-id library; see README.md.
// A language id is a culture name in lower case, e.g. "en-us"; the names come from .NET's cultures.
using System.Globalization;

namespace LangID2.Interop
{
    public class LanguageID
    {
        private readonly CultureInfo culture;

        public LanguageID(string id)
        {
            FullID = (id ?? "").ToLowerInvariant();
            try
            {
                if (FullID.Length > 0)
                    culture = CultureInfo.GetCultureInfo(FullID);
            }
            catch (CultureNotFoundException)
            {
                culture = null;
            }
        }

        /// <summary>the language of the current user interface culture</summary>
        public static LanguageID SystemLanguageID
        {
            get { return new LanguageID(CultureInfo.CurrentUICulture.Name); }
        }

        public string FullID { get; private set; }

        public bool IsOk { get { return culture != null; } }

        public string EnglishLanguageName
        {
            get { return culture == null ? FullID : (culture.IsNeutralCulture ? culture : culture.Parent).EnglishName; }
        }

        public string EnglishCountryName
        {
            get { return culture == null || culture.IsNeutralCulture ? "" : new RegionInfo(culture.Name).EnglishName; }
        }

        /// <summary>the flag image; every language shows the same blank placeholder</summary>
        public global::System.Uri FlagResourceURI
        {
            get { return new global::System.Uri("pack://application:,,,/LangID2.Interop;component/Resources/flag.png"); }
        }

        public override bool Equals(object obj)
        {
            LanguageID other = obj as LanguageID;
            return other != null && other.FullID == FullID;
        }

        public override int GetHashCode() { return FullID.GetHashCode(); }

        public override string ToString() { return FullID; }
    }
}
