/*
 * Exposes a native registry access task as read-only properties. Each getter calls into native
 * code on every read and caches nothing. IsInstance lets AdminTaskFactory test a raw pointer
 * before choosing this wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivacyProtector.Interop.classes.tasks
{
    public class RegistryAccessTask : AdminTask
    {
        /// <summary>
        /// Native code returns this enum directly, so the member order must match its numbering:
        /// Unknown 0, Dword 1, String 2.
        /// </summary>
        public enum RegistryValueTypeEnum
        {
            Unknown,
            Dword,
            String
        }
        /// <summary>
        /// Matched to the native return value by ordinal: WriteDwordValue 0, WriteStringValue 1,
        /// DeleteValue 2.
        /// </summary>
        public enum OperationTypeEnum
        {
            WriteDwordValue,
            WriteStringValue,
            DeleteValue
        }

        [DllImport(Constants.DllName)]
        private static extern int PPROT_IS_REGISTRATIONACCESS_TASK(
            IntPtr instance   
        );   
        [DllImport(Constants.DllName)]
        private static extern OperationTypeEnum PPROT_REGISTRATIONACCESS_TASK_GetOperationType(
            IntPtr instance           
        );
        [DllImport(Constants.DllName)]
        private static extern IntPtr PPROT_REGISTRATIONACCESS_TASK_GetUri(
            IntPtr instance           
        );
        [DllImport(Constants.DllName)]
        private static extern IntPtr PPROT_REGISTRATIONACCESS_TASK_GetValueName(
           IntPtr instance     
        );
        [DllImport(Constants.DllName)]
        private static extern RegistryValueTypeEnum PPROT_REGISTRATIONACCESS_TASK_GetValueType(
           IntPtr instance   
        );
        [DllImport(Constants.DllName)]
        private static extern Int32 PPROT_REGISTRATIONACCESS_TASK_GetDwordValue(
            IntPtr instance
        );
        [DllImport(Constants.DllName)]
        private static extern IntPtr PPROT_REGISTRATIONACCESS_TASK_GetStringValue(
            IntPtr instance             
        );
        public static bool IsInstance(IntPtr _instance)
        {
            // Any nonzero native result counts as a match.
            return PPROT_IS_REGISTRATIONACCESS_TASK(_instance) != 0;
        }

        public RegistryAccessTask(IntPtr _instance):base(_instance) {}

        public OperationTypeEnum OperationType
        {
            get
            {
                return PPROT_REGISTRATIONACCESS_TASK_GetOperationType(this.Instance);
            }
        }
        public Peru.Uri Uri
        {
            get
            {
                // A new Uri is built from the native string on every read.
                return new Peru.Uri(
                    PPBase.getStringFromIntPtr(
                        PPROT_REGISTRATIONACCESS_TASK_GetUri(
                        this.Instance)));
            }
        }
        public String ValueName
        {
            get
            {
                return PPBase.getStringFromIntPtr(PPROT_REGISTRATIONACCESS_TASK_GetValueName(this.Instance));
            }
        }

        public RegistryValueTypeEnum RegistryValueType
        {
            get
            {
                return PPROT_REGISTRATIONACCESS_TASK_GetValueType(this.Instance);
            }
        }
        /// <summary>
        /// This getter does not consult RegistryValueType, so the native value is read whatever
        /// type the task reports.
        /// </summary>
        public int DwordValue
        {
            get
            {
                return PPROT_REGISTRATIONACCESS_TASK_GetDwordValue(this.Instance);
            }
        }
        public String StringValue
        {
            get
            {
                // The native string pointer is converted through PPBase.getStringFromIntPtr on
                // each read.
                return PPBase.getStringFromIntPtr(
                    PPROT_REGISTRATIONACCESS_TASK_GetStringValue(
                    this.Instance));
            }
        }
    }
}
