/*
 * Turns a native task pointer into a typed wrapper by asking native code about its kind, testing
 * for a registry access task before a file deletion task and throwing for anything else.
 */
namespace PrivacyProtector.Interop.classes.tasks
{
    public class AdminTaskFactory
    {
        public static AdminTask CreateFromIntPtr(System.IntPtr task)
        {
            if(RegistryAccessTask.IsInstance(task))
            {
                return new RegistryAccessTask(task);
            }
            if(FileDeletionTask.IsInstance(task))
            {
                return new FileDeletionTask(task);
            }
            throw new System.Exception("unknown task type for AdminTaskFactory.CreateFromIntPtr");
        }
    }
}
