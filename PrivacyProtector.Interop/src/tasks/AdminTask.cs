/*
 * Base for native task wrappers; its constructor is protected, so only subclasses construct it.
 */
using Peru;
namespace PrivacyProtector.Interop.classes.tasks
{
    public class AdminTask : BaseObject
    {
        protected AdminTask( System.IntPtr _Instance) : base(_Instance)
        {}
    }
}
