/*
 * Declares an empty internal class with no members or behavior.
 */
namespace PrivacyProtector.Interop.classes
{
    class MyListItem
    {
    }

}
