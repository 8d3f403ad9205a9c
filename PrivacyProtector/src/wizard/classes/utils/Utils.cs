using Ash_Lang2.Interop;

namespace PrivacyProtector.wizard.classes.utils
{
    /// <summary>
    /// Display helpers of the burn pages.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Display name of a disc type: ADAV_MEDIUM_DVD_PLUS_R gives "DVD PLUS R", an unknown type
        /// "disc".
        /// </summary>
        public static string MediumTypeToString(Adav2.Interop.Types.MediumType type)
        {
            string name = type.ToString().Replace("ADAV_MEDIUM_", "");
            if (name == "UNKNOWN")
                return Lang._("PrivacyProtector.MediumType.Unknown", "disc");
            return name.Replace('_', ' ');
        }
    }
}
