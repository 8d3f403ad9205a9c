/*
 * Base for native-object wrappers, which hands the native pointer to Peru.BaseObject, plus the
 * shared helper that copies a native UTF-16 string and frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace PrivacyProtector.Interop.classes
{
    public class PPBase : Peru.BaseObject
    {
        static public String getStringFromIntPtr(IntPtr p)
        {
            String sRes = Marshal.PtrToStringUni(p);
            // Freed right after copying, so callers must not use or release the same pointer
            // again.
            PPROT_ReleaseString(p);
            return sRes;
        }

        public PPBase(IntPtr _Instance) : base (_Instance)
        {
        }

        protected static int PPBASE_FALSE = 0;
        protected static int PPBASE_TRUE = 1;

        [DllImport(Constants.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern void PPROT_ReleaseString(IntPtr pObject);
    }
}
