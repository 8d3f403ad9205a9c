/*
 * Wraps a native file-deletion task. One constructor wraps an existing pointer, and the other has
 * native code create an instance from a URI string. FileUri reads the URI back from native code on
 * each access. IsInstance lets AdminTaskFactory test a raw pointer before choosing this wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivacyProtector.Interop.classes.tasks
{
    public class FileDeletionTask: AdminTask
    {

        [DllImport(Constants.DllName)]
        private static extern IntPtr PPROT_FILEDELETION_CreateInstance(
            [MarshalAs(UnmanagedType.LPWStr)]String sFileUri
        );
        [DllImport(Constants.DllName)]
        private static extern int PPROT_IS_FILEDELETION_TASK(
            IntPtr instance   
        );   
        [DllImport(Constants.DllName)]
        private static extern IntPtr PPROT_FILEDELETION_TASK_GetUri(
            IntPtr instance        
        );

        public static bool IsInstance(IntPtr _instance)
        {
            // Any nonzero native result counts as a match.
            return PPROT_IS_FILEDELETION_TASK(_instance) != 0;
        }

        /// <summary>
        /// The base constructor receives IntPtr.Zero, and the instance field is then assigned the
        /// pointer returned by native creation.
        /// </summary>
        public FileDeletionTask(Peru.Uri fileUri)
            : base(IntPtr.Zero)
        {
            instance = FileDeletionTask.PPROT_FILEDELETION_CreateInstance(fileUri.ToString());
        }

        public FileDeletionTask(IntPtr _Instance):base (_Instance)
        {
        }

        public Peru.Uri FileUri
        {
            get
            {
                // Each read calls native code, converts the returned pointer with
                // PPBase.getStringFromIntPtr and builds a new Uri.
                return new Peru.Uri(PPBase.getStringFromIntPtr(FileDeletionTask.PPROT_FILEDELETION_TASK_GetUri(this.Instance)));
            }
        }
    }
}
