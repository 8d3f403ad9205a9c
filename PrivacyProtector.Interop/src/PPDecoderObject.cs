/*
 * Wraps a native decoder instance. Init stores five managed handlers in static fields and
 * registers six static delegates with native code. DoTask runs the decode with its string
 * arguments marshaled as UTF-16, and DeInit unregisters the callbacks and clears the handlers.
 * Native code calls back through the delegates, which turn string pointers into managed strings
 * and forward them to whichever handler is currently stored. Because handlers and delegates are
 * static, every PPDecoderObject shares them, so the latest Init replaces the handlers for all
 * instances; with no handler stored, each callback returns a fallback value.
 */
using System;
using System.Runtime.InteropServices;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace PrivacyProtector.Interop.classes
{
  #region topclasses
    public class PPDecoderObject : PPBase
    {
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        public PPDecoderObject(IntPtr _Instance) : base(_Instance)    {}
        /// <summary>
        /// The handlers are stored before the native registration, so any callback that arrives
        /// after registration finds them. Any argument may be null, and the matching callback then
        /// returns its fallback. The native result is returned unchanged.
        /// </summary>
        public Int32 Init(
            IShowMessageHandler pMessageHandler,
            IWrongPasswordHandler pWrongPasswordHandler,
            IStatusProgressMessagehandler pStatusProgressMessageHandler,
            IGetCancelMessageHandler pGetCancelMessageHandler,
            IAdminTaskCallbackMessageHandler pAdminTaskCallbackMessageHandler)  {
            m_pStatusProgressMessageHandler = pStatusProgressMessageHandler;
            m_pShowMessageHandler = pMessageHandler;
            m_pWrongPasswordHandler = pWrongPasswordHandler;
            m_pGetCancelMessageHandler = pGetCancelMessageHandler;
            m_pAdminTaskCallbackMessageHandler = pAdminTaskCallbackMessageHandler;

            // Six function pointers are registered, including the delete-string callback that
            // releases strings returned by the password callback; the argument order must match
            // the native signature.
            return PPROT_DE_InitCallbacks(
                    instance,
                    m_PPROT_ShowMessageHandlerCallbackFunc,
                    m_PPROT_WrongPasswordHandlerCallbackFunc,
                    m_PPROT_DeleteStringHandlerCallbackFunc,
                    m_PPROT_HandleStatusMessageHandlerCallbackFunc,
                    m_PPROT_HandleGetCancelMessageHandlerCallbackFunc,
                    m_PPROT_AdminTaskCallbackFunc
                );
        }
        /// <summary>
        /// The native callbacks are broken first and the handlers cleared afterwards; since the
        /// handler fields are static, this also detaches handlers installed through any other
        /// decoder instance.
        /// </summary>
        public Int32 DeInit()   {
            int nResult = PPROT_DE_BreakCallbacks(instance);
            m_pStatusProgressMessageHandler = null;
            m_pShowMessageHandler = null;
            m_pWrongPasswordHandler = null;
            m_pGetCancelMessageHandler = null;
            m_pAdminTaskCallbackMessageHandler = null;
            return nResult;
        }

        [DllImport(Constants.DllName, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 PPROT_DE_InitCallbacks(
        IntPtr pEncoderDecoderObject,
        [MarshalAs(UnmanagedType.FunctionPtr)]ShowMessageHandlerCallbackFunc ShowMessageHandlerCallbackPtr,
        [MarshalAs(UnmanagedType.FunctionPtr)]WrongPasswordHandlerCallbackFunc WrongPasswordHandlerCallbackPtr,
        [MarshalAs(UnmanagedType.FunctionPtr)]DeleteStringHandlerCallbackFunc DeleteStringHandlerCallbackPtr,
        [MarshalAs(UnmanagedType.FunctionPtr)]HandleStatusMessageHandlerCallbackFunc HandleStatusMessageHandlerCallbackPtr,
        [MarshalAs(UnmanagedType.FunctionPtr)]HandleGetCancelHandlerCallbackFunc HandleGetCancelHandlerCallbackPtr,
        [MarshalAs(UnmanagedType.FunctionPtr)]AdminTaskCallbackFunc adminTaskCallbackPtr);
       
        [DllImport(Constants.DllName, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 PPROT_DE_BreakCallbacks(IntPtr pEncoderDecoderObject);

        
        
        
        /// <summary>
        /// Both URIs are converted with ToString and passed as wide strings, and passwordType is
        /// sent as its ordinal, so ptString is 0, ptUri 1 and ptDrive 2. A null srcFile or
        /// destinationUri throws before the native call is made.
        /// </summary>
        public int DoTask(Peru.Uri srcFile, string sPassword, PPEncoderObject.PassType passwordType, Peru.Uri destinationUri)
        {
            return PPROT_DE_DoTask(
                instance,
                srcFile.ToString(),
                sPassword,
                (int)passwordType,
                destinationUri.ToString());
        }
        [DllImport(Constants.DllName, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 PPROT_DE_DoTask(
            [In] IntPtr pEncoderDecoderObject,
            [In][MarshalAs(UnmanagedType.LPWStr)] String sSrcFile,
            [In][MarshalAs(UnmanagedType.LPWStr)] String sPassword,
            [In] Int32 nPasswordType,
            [In][MarshalAs(UnmanagedType.LPWStr)] String sNewDest);

        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        //Callback private static functions 
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////

              
        private static Int32 PPROT_GetCancelMessageHandlerCallback()
        {
            // With no handler stored, this returns 1, the same value produced when the handler
            // reports true; a handler's false becomes 0.
            if (m_pGetCancelMessageHandler != null)
            {
                if (m_pGetCancelMessageHandler.getCancel())
                {
                    return 1;
                }
                else
                    return 0;
            }
            return 1;
        }
        /// <summary>
        /// With no handler stored, the pointer is not inspected. Otherwise AdminTaskFactory wraps
        /// it, checking for a registry access task before a file deletion task, and throws for a
        /// pointer that is neither.
        /// </summary>
        private static void PPROT_AdminTaskCallback(IntPtr pTask)
        {
             if (m_pAdminTaskCallbackMessageHandler != null)  {
                 m_pAdminTaskCallbackMessageHandler.HandleTask(tasks.AdminTaskFactory.CreateFromIntPtr(pTask));
            }
        }
        /// <summary>
        /// A null text pointer becomes an empty string, nMsgType is cast directly to Statustype,
        /// and -1 is returned when no handler is stored.
        /// </summary>
        private static Int32 PPROT_HandleStatusMessageHandlerCallback(Int32 nMsgType, Double fValue1, Double fValue2, IntPtr sText)
        {
            String sTextString = "";
            if (sText != System.IntPtr.Zero)
            {
               sTextString = getStringFromIntPtr(sText);
            }
            if (m_pStatusProgressMessageHandler != null)
            {
                return m_pStatusProgressMessageHandler.handleStatusProgressMessage((Statustype)nMsgType, fValue1, fValue2, sTextString);
            }
            return -1;
        }
        /// <summary>
        /// Either text pointer may be null, and it is then passed to the handler as an empty
        /// string; the result is -1 without a handler, otherwise the handler's return value.
        /// </summary>
        private static Int32 PPROT_ShowMessageCallback(Int32 nButtonType, IntPtr sText1, IntPtr sText2, Int32 nAdditionalParams)
        {
            String sText1String = "";
            if (sText1 != System.IntPtr.Zero)
            {
                 sText1String = getStringFromIntPtr(sText1);
            }
            String sText2String = "";
            if (sText2 != System.IntPtr.Zero)
            {
                sText2String = getStringFromIntPtr(sText2);
            }

            if (m_pShowMessageHandler != null)
            {
                return m_pShowMessageHandler.showMessage(nButtonType, sText1String, sText2String, nAdditionalParams);
            }
            return -1;
        }
        /// <summary>
        /// The handler's reply is copied with StringToCoTaskMemUni, and the delete-string callback
        /// releases such memory with the matching FreeCoTaskMem. Without a handler, IntPtr.Zero is
        /// returned and the two ref values keep whatever native code set.
        /// </summary>
        private static IntPtr PPROT_WrongPasswordHandlerCallback(ref Int32 nResult, ref Int32 nPasswordType, IntPtr sPathInArchive)
        {
            String sPathInArchiveString = "";
            if (sPathInArchive != System.IntPtr.Zero)
            {
                sPathInArchiveString = getStringFromIntPtr(sPathInArchive);
            }

            if (m_pWrongPasswordHandler != null)
            {
                return Marshal.StringToCoTaskMemUni(m_pWrongPasswordHandler.handleWrongPassword(ref nResult, ref nPasswordType, sPathInArchiveString));
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Releases a string allocated in COM task memory, such as the password reply. A null
        /// pointer is ignored, and the result is always 0.
        /// </summary>
        private static Int32 PPROT_DeleteStringHandlerCallback(IntPtr sText)
        {
            if (sText != System.IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(sText);
            }
            return 0;
        }
        #endregion

        #region callbacktypes
        /// <summary>
        /// Winapi selects the platform's default calling convention, and each parameter list must
        /// match the way native code invokes the pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate Int32 ShowMessageHandlerCallbackFunc(
            Int32 nButtonType,
            IntPtr sText1,
            IntPtr sText2,
            Int32 nAdditionalParams
        );
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate IntPtr WrongPasswordHandlerCallbackFunc(
            ref Int32 nResult,
            ref Int32 nPasswordType,
            IntPtr sPathInArchive
        );
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate Int32 DeleteStringHandlerCallbackFunc(
            IntPtr sText
        );
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate Int32 HandleStatusMessageHandlerCallbackFunc(
            Int32 nMsgType,
            Double fValue1,
            Double fValue2,
            IntPtr sText
        );
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate Int32 HandleGetCancelHandlerCallbackFunc();

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate void AdminTaskCallbackFunc(IntPtr pTask);

        #endregion /////////////////
        #region privprot_statics

        /// <summary>
        /// Each delegate is created once in a static field and reused by every Init call; holding
        /// the reference here stops the garbage collector from reclaiming it while native code
        /// still holds its function pointer.
        /// </summary>
        private static ShowMessageHandlerCallbackFunc m_PPROT_ShowMessageHandlerCallbackFunc = new ShowMessageHandlerCallbackFunc((value1, value2, value3, value4) =>
        {
            return PPROT_ShowMessageCallback(value1, value2, value3, value4);
        });
        /// <summary>
        /// The ref parameters are forwarded by reference, so a handler's writes to nResult and
        /// nPasswordType reach the native caller.
        /// </summary>
        private static WrongPasswordHandlerCallbackFunc m_PPROT_WrongPasswordHandlerCallbackFunc = new WrongPasswordHandlerCallbackFunc((ref Int32 value1, ref Int32 value2, IntPtr value3) =>
        {
            return PPROT_WrongPasswordHandlerCallback(ref value1, ref value2, value3);
        });
        private static DeleteStringHandlerCallbackFunc m_PPROT_DeleteStringHandlerCallbackFunc = new DeleteStringHandlerCallbackFunc((value1) =>
        {
            return PPROT_DeleteStringHandlerCallback(value1);
        });
        private static HandleStatusMessageHandlerCallbackFunc m_PPROT_HandleStatusMessageHandlerCallbackFunc = new HandleStatusMessageHandlerCallbackFunc((value1, value2, value3, value4) =>
        {
            return PPROT_HandleStatusMessageHandlerCallback(value1, value2, value3, value4);
        });
        private static HandleGetCancelHandlerCallbackFunc m_PPROT_HandleGetCancelMessageHandlerCallbackFunc = new HandleGetCancelHandlerCallbackFunc(() =>
            {
                return PPROT_GetCancelMessageHandlerCallback();
            });

        private static AdminTaskCallbackFunc m_PPROT_AdminTaskCallbackFunc = new AdminTaskCallbackFunc((value1) =>
        {
            PPROT_AdminTaskCallback(value1);
        });

        /// <summary>
        /// These fields are shared by all decoder instances and read at call time, so replacing or
        /// clearing them takes effect on the next callback.
        /// </summary>
        private static IShowMessageHandler m_pShowMessageHandler = null;
        private static IWrongPasswordHandler m_pWrongPasswordHandler = null;
        private static IStatusProgressMessagehandler m_pStatusProgressMessageHandler = null;
        private static IGetCancelMessageHandler m_pGetCancelMessageHandler = null;
        private static IAdminTaskCallbackMessageHandler m_pAdminTaskCallbackMessageHandler = null;
        #endregion privprot
    }
}
