/*
 * Four ordered values: pl_unknown -2, pl_okay -1, pl_dubious 0, pl_critical 1.
 */
namespace PrivacyProtector.Interop.classes
{
    public enum PrivacyLevel
    {
        pl_unknown = -2,
        pl_okay=-1,
        pl_dubious=0,
        pl_critical=1,
    };
}
