namespace PrivacyProtector
{
    /// <summary>
    /// Edition variants, compared with Codeman.VersionState: states up to OEM are the OEM variant.
    /// </summary>
    public static class CodemanLite
    {
        public enum VARIANT
        {
            OEM,
            RETAIL
        }
    }
}
