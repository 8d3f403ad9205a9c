/*
 * Wraps a native cleaner object that runs scan and clean passes in native code and relays
 * progress, per-object clean decisions and admin tasks to managed handler interfaces. Each
 * callback is a static delegate forwarding to a static method, which looks up its handler in a
 * static field. DoScan and DoClean fill those fields before the native call and null them after,
 * so the handlers are shared by all instances and reachable only while a pass runs. With no
 * handler set, the value callbacks return -1 and the admin task callback does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivacyProtector.Interop.classes
{
    public class PPCleanerAppObject : PPBase
    {
        public PPCleanerAppObject(IntPtr _Instance) : base(_Instance)
        {
        }

        public int DoScan(IUpdateStateMessageHandler pUpdateStateMessageHandler)
        {
            m_pUpdateStateMessageHandler = pUpdateStateMessageHandler;
            // Progress callbacks made during the native scan reach the handler through the static
            // field set just above.
            int nRet = PPROT_CL_DoScan(instance, m_PPROT_UpdateStateHandlerCallbackFunc);
            m_pUpdateStateMessageHandler = null;
            return nRet;
        }

        /// <summary>
        /// nDeletedObjectCount is passed by reference so native code can write back into the
        /// caller's variable.
        /// </summary>
        public int DoClean(IUpdateStateMessageHandler pUpdateStateMessageHandler, ICleanCallbackMessageHandler pCleanCallbackMessageHandler, IAdminTaskCallbackMessageHandler pAdminTaskCallbackMessageHandler, ref int nDeletedObjectCount)
        {
            m_pUpdateStateMessageHandler = pUpdateStateMessageHandler;
            m_pCleanCallbackMessageHandler = pCleanCallbackMessageHandler;
            m_pAdminTaskCallbackMessageHandler = pAdminTaskCallbackMessageHandler;
            int nRet = PPROT_CL_DoClean(instance, m_PPROT_UpdateStateHandlerCallbackFunc, m_PPROT_CleanHandlerCallbackFunc, m_PPROT_AdminTaskCallbackFunc, ref nDeletedObjectCount);
            // All three are cleared after the call, so any later callback falls back to the
            // no-handler result.
            m_pUpdateStateMessageHandler = null;
            m_pCleanCallbackMessageHandler = null;
            m_pAdminTaskCallbackMessageHandler = null;
            return nRet;
        }

        public String GetUniqueGroupName(int nUniqueId)
        {
            // The group name comes back as a native string, which getStringFromIntPtr copies and
            // frees.
            return getStringFromIntPtr(PPROT_CL_getUniqueGroupName(base.Instance, nUniqueId));
        }

        #region UpdateStateHandlerCallback

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        delegate int UpdateStateHandlerCallbackFunc(int nStateType, int nUniqueId, IntPtr sMessage, double fValue, int nCount);
        /// <summary>
        /// Static so the delegate stays alive for as long as native code may hold its function
        /// pointer.
        /// </summary>
        private static UpdateStateHandlerCallbackFunc m_PPROT_UpdateStateHandlerCallbackFunc = (value1, value2, value3, value4, value5) => PPROT_UpdateStateHandlerCallback(value1, value2, value3, value4, value5);

        private static IUpdateStateMessageHandler m_pUpdateStateMessageHandler;

        /// <summary>
        /// A zero message pointer gives an empty string; otherwise the message is copied and
        /// released before the handler runs. The state int is cast to CleanerState, and the
        /// handler's return value goes back to native code.
        /// </summary>
        static int PPROT_UpdateStateHandlerCallback(int nStateType, int nUniqueId, IntPtr sMessage, double fValue, int nCount)
        {
            if (m_pUpdateStateMessageHandler != null)
            {
                String sMessageString = "";
                if (sMessage != IntPtr.Zero)
                {
                    sMessageString = getStringFromIntPtr(sMessage);
                }
                return m_pUpdateStateMessageHandler.UpdateObjectProgressState((CleanerState)nStateType, nUniqueId, sMessageString, fValue, nCount);
            }
            if (sMessage != IntPtr.Zero)
            {
                // Without a handler the message is only released.
                getStringFromIntPtr(sMessage);
            }
            return -1;
        }

        #endregion UpdateStateHandlerCallback

        #region AdminTaskCallback

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        delegate void AdminTaskCallbackFunc(IntPtr taskObject);
        private static AdminTaskCallbackFunc m_PPROT_AdminTaskCallbackFunc = (value1) => PPROT_AdminTaskCallback(value1);

        private static IAdminTaskCallbackMessageHandler m_pAdminTaskCallbackMessageHandler;

        /// <summary>
        /// AdminTaskFactory turns the task pointer into a managed task for the handler; with no
        /// handler the pointer is ignored, and nothing is returned to native code in either case.
        /// </summary>
        static void PPROT_AdminTaskCallback(IntPtr pAdminTask)
        {
            if (m_pAdminTaskCallbackMessageHandler != null)
            {
                m_pAdminTaskCallbackMessageHandler.HandleTask(tasks.AdminTaskFactory.CreateFromIntPtr(pAdminTask));
                return;
            }
        }

        #endregion AdminTaskCallback

        #region CleanHandlerCallback

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        delegate int CleanHandlerCallbackFunc(Int32 nUniqueId, int nCallbackType, int nValue1);
        private static CleanHandlerCallbackFunc m_PPROT_CleanHandlerCallbackFunc = (value1, value2, value3) => PPROT_CleanHandlerCallback(value1, value2, value3);

        private static ICleanCallbackMessageHandler m_pCleanCallbackMessageHandler;

        /// <summary>
        /// Every callback type other than cmt_ObjectCleanEnabled is treated as a clean-state
        /// update. Only for those is nValue1 read, as a CleanerResult.
        /// </summary>
        static int PPROT_CleanHandlerCallback(Int32 nUniqueId, int nCallbackType, int nValue1)
        {
            if (m_pCleanCallbackMessageHandler != null)
            {
                switch ((CleanerMessageType)nCallbackType)
                {
                    // cmt_ObjectCleanEnabled asks whether an object should be cleaned: 1 means clean it, 0
                    // means skip it.
                    case CleanerMessageType.cmt_ObjectCleanEnabled:
                        {
                            if (!m_pCleanCallbackMessageHandler.IsObjectCleanEnabled(nUniqueId))
                            {
                                return 0;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                    default:
                        {
                            return m_pCleanCallbackMessageHandler.UpdateObjectCleanState(nUniqueId, (CleanerResult)nValue1);
                        }

                }

            }
            return -1;
        }

        #endregion CleanHandlerCallback

        #region Interop

        [DllImport(Constants.DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr PPROT_CL_getUniqueGroupName(IntPtr instance, int nUniqueId);

        [DllImport(Constants.DllName, CallingConvention = CallingConvention.StdCall)]
        static extern int PPROT_CL_DoScan(IntPtr pCleanerAppObject, [MarshalAs(UnmanagedType.FunctionPtr)] UpdateStateHandlerCallbackFunc updateStateHandlerCallbackPtr);

        /// <summary>
        /// No CallingConvention is given here, so the platform default Winapi applies, which is the
        /// same as the StdCall on the imports above on Windows.
        /// </summary>
        [DllImport(Constants.DllName)]
        static extern int PPROT_CL_DoClean(IntPtr pCleanerAppObject, [MarshalAs(UnmanagedType.FunctionPtr)] UpdateStateHandlerCallbackFunc updateStateHandlerCallbackPtr, [MarshalAs(UnmanagedType.FunctionPtr)] CleanHandlerCallbackFunc cleanHandlerCallbackPtr, [MarshalAs(UnmanagedType.FunctionPtr)] AdminTaskCallbackFunc adminTaskCallbackFuncPtr, ref int nDeletedObjectCount);

        #endregion Interop



    }
}
