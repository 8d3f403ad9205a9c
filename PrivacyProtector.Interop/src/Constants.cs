/*
 * Holds the file name of the native library that every P/Invoke import here loads.
 */
namespace PrivacyProtector.Interop.classes
{
    class Constants
    {
        public const string DllName = "privprot_shared.dll";
    }
}
