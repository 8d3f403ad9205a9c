/*
 * Wraps a native encoder instance. Init stores four managed handlers in static fields and
 * registers five static callback delegates with native code; unlike the decoder, it takes no
 * wrong-password handler. SetPassword, StartTask, SetBaseFolder, AddFile and DoTask each forward
 * their arguments to one native call on the same instance and return its result uninterpreted. The
 * callbacks convert native string pointers and forward them to the stored handlers, falling back
 * to fixed return values when none is stored. Because the handler and delegate fields are static,
 * the latest Init or DeInit on any encoder affects all encoders.
 */
using System;
using System.Runtime.InteropServices;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace PrivacyProtector.Interop.classes
{
    #region topclasses
    public class PPEncoderObject : PPBase
    {
         #region Types
        /// <summary>
        /// Each signature must match the native callback it is registered as, and Winapi selects
        /// the platform's default calling convention.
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
        #endregion /////////////
        

        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        public PPEncoderObject(IntPtr _Instance) : base(_Instance) {}
        /// <summary>
        /// The handlers are stored before the native registration, so callbacks find them once
        /// native code starts calling. Any argument may be null, and the matching callback then
        /// uses its fallback return.
        /// </summary>
        public Int32 Init(
            IShowMessageHandler pMessageHandler,
            IStatusProgressMessagehandler pStatusProgressMessageHandler,
            IGetCancelMessageHandler pGetCancelMessageHandler,
            IAdminTaskCallbackMessageHandler pAdminTaskCallbackMessageHandler)
        {
            m_pStatusProgressMessageHandler = pStatusProgressMessageHandler;
            m_pShowMessageHandler = pMessageHandler;
            m_pGetCancelMessageHandler = pGetCancelMessageHandler;
            _pAdminTaskCallbackMessageHandler = pAdminTaskCallbackMessageHandler;
            // Five pointers are registered, with no wrong-password callback, in the order the
            // native signature expects.
            return PPROT_EN_InitCallbacks(
                    instance,
                    m_PPROT_ShowMessageHandlerCallbackFunc,
                    m_PPROT_DeleteStringHandlerCallbackFunc,
                    m_PPROT_HandleStatusMessageHandlerCallbackFunc,
                    m_PPROT_HandleGetCancelMessageHandlerCallbackFunc,
                    m_PPROT_AdminTaskCallbackFunc);
        }
        /// <summary>
        /// The native callbacks are broken first and the static handlers cleared afterwards, which
        /// detaches them for every encoder instance because the fields are shared.
        /// </summary>
        public Int32 DeInit()
        {
          int nResult = PPROT_EN_BreakCallbacks(instance);
          m_pStatusProgressMessageHandler = null;
          m_pShowMessageHandler = null;
          m_pGetCancelMessageHandler = null;
          _pAdminTaskCallbackMessageHandler = null;
          return nResult;
        }

        [DllImport(Constants.DllName, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 PPROT_EN_InitCallbacks(
            IntPtr pEncoderDecoderObject,
            [MarshalAs(UnmanagedType.FunctionPtr)]ShowMessageHandlerCallbackFunc ShowMessageHandlerCallbackPtr,
            [MarshalAs(UnmanagedType.FunctionPtr)]DeleteStringHandlerCallbackFunc DeleteStringHandlerCallbackPtr,
            [MarshalAs(UnmanagedType.FunctionPtr)]HandleStatusMessageHandlerCallbackFunc HandleStatusMessageHandlerCallbackPtr,
            [MarshalAs(UnmanagedType.FunctionPtr)]HandleGetCancelHandlerCallbackFunc HandleGetCancelHandlerCallbackPtr,
            [MarshalAs(UnmanagedType.FunctionPtr)]AdminTaskCallbackFunc adminTaskCallbackPtr);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 PPROT_EN_BreakCallbacks(IntPtr pEncoderDecoderObject);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 PPROT_EN_Encryption_SetPassword(
            [In] IntPtr pEncoderDecoderObject,
            [In][MarshalAs(UnmanagedType.LPWStr)] String sPassword,
            [In] Int32 nPasswordType);

        /// <summary>
        /// The options arrive as 0 or 1, converted from booleans by StartTask.
        /// </summary>
        [DllImport(Constants.DllName, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 PPROT_EN_Encryption_StartTask(
            [In] IntPtr pEncoderDecoderObject,
            [In][MarshalAs(UnmanagedType.LPWStr)] String sDestinationFile,
            [In] Int32 nUseCompression,
            [In] Int32 nMakeSelfExtracting,
            [In] Int32 nVerify);

        /// <summary>
        /// nMode tells native code how to treat the path: SetBaseFolder passes 0 and AddFile passes
        /// 1.
        /// </summary>
        [DllImport(Constants.DllName, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 PPROT_EN_Encryption_AddItem(
            [In] IntPtr pEncoderDecoderObject,
            [In][MarshalAs(UnmanagedType.LPWStr)] String sDestinationFile,
            [In] Int32 nMode);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 PPROT_EN_Encryption_DoTask([In] IntPtr pEncoderDecoderObject);

        
        #region Enums

        public enum PassStrength
        {
            StrengthWeak, StrengthMedium, StrengthGood, StrengthBest
        }
        /// <summary>
        /// Sent to native code as its ordinal: ptString is 0, ptUri 1 and ptDrive 2. Reordering the
        /// members changes the values native code receives.
        /// </summary>
        public enum PassType
        {
            ptString, ptUri, ptDrive
        }
        #endregion////////////  

        /// <summary>
        /// The password is marshaled as a UTF-16 string, and the native result is returned
        /// unchecked.
        /// </summary>
        public int SetPassword(string sPassword, PassType passwordType)
        {
            return PPROT_EN_Encryption_SetPassword(
               instance,
               sPassword,
               (int) passwordType);
            
        }
        /// <summary>
        /// Each boolean becomes 1 or 0, so StartTask(uri, true, false, true) passes 1, 0, 1. A null
        /// destinationUri throws at ToString before native code is reached.
        /// </summary>
        public int StartTask(Peru.Uri destinationUri, Boolean bUseCompression, Boolean bMakeSelfExtracting, Boolean bVerify)
        {
            return PPROT_EN_Encryption_StartTask(
                instance,
                destinationUri.ToString(),
                bUseCompression ? 1 : 0,
                bMakeSelfExtracting ? 1 : 0,
                bVerify ? 1 : 0);
        }
      
        /// <summary>
        /// Uses the same native add call as AddFile and differs only by passing mode 0.
        /// </summary>
        public int SetBaseFolder(Peru.Uri uri)
        {
            return PPROT_EN_Encryption_AddItem(
                instance,
                uri.ToString(),
                0);
        }
        /// <summary>
        /// Passes mode 1, and the path native code receives is the URI's ToString result.
        /// </summary>
        public int AddFile(Peru.Uri Uri)
        {
            return PPROT_EN_Encryption_AddItem(
               instance,
               Uri.ToString(),
               1);
        }

        /// <summary>
        /// Only the instance pointer is passed; the password, destination, options and items come
        /// from earlier calls on the same native object.
        /// </summary>
        public int DoTask()
        {
            return PPROT_EN_Encryption_DoTask(instance);
        }

        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        //Callback private static functions 
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////


        private static Int32 PPROT_GetCancelMessageHandlerCallback()
        {
            // With no handler stored, this returns 1, the same value produced when getCancel
            // returns true; false becomes 0.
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
        /// With no handler stored, the pointer is ignored. Otherwise AdminTaskFactory wraps it and
        /// throws for a pointer that is neither a registry access task nor a file deletion task.
        /// </summary>
        private static void PPROT_AdminTaskCallback(IntPtr pTask)
        {
            if (_pAdminTaskCallbackMessageHandler != null)
            {
                _pAdminTaskCallbackMessageHandler.HandleTask(tasks.AdminTaskFactory.CreateFromIntPtr(pTask));
            }
        }
        /// <summary>
        /// A null text pointer becomes an empty string, and -1 is returned when no handler is
        /// stored.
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
        /// Null text pointers are passed on as empty strings, and the result is -1 without a
        /// handler, otherwise the handler's return value.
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
        /// Frees memory allocated in COM task memory. A null pointer is ignored, and the result is
        /// always 0.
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

        #region privprot_statics
        /// <summary>
        /// These delegate instances are created once per type; keeping them in static fields stops
        /// the garbage collector from reclaiming them while native code holds their function
        /// pointers.
        /// </summary>
        private static HandleGetCancelHandlerCallbackFunc m_PPROT_HandleGetCancelMessageHandlerCallbackFunc = (new HandleGetCancelHandlerCallbackFunc(() =>
        {
            return PPEncoderObject.PPROT_GetCancelMessageHandlerCallback();
        }));
        private static ShowMessageHandlerCallbackFunc m_PPROT_ShowMessageHandlerCallbackFunc = (new ShowMessageHandlerCallbackFunc((value1, value2, value3, value4) =>
        {
            return PPEncoderObject.PPROT_ShowMessageCallback(value1, value2, value3, value4);
        }));
        private static DeleteStringHandlerCallbackFunc m_PPROT_DeleteStringHandlerCallbackFunc = (new DeleteStringHandlerCallbackFunc((value1) =>
        {
            return PPEncoderObject.PPROT_DeleteStringHandlerCallback(value1);
        }));
        private static HandleStatusMessageHandlerCallbackFunc m_PPROT_HandleStatusMessageHandlerCallbackFunc = (new HandleStatusMessageHandlerCallbackFunc((value1, value2, value3, value4) =>
        {
            return PPEncoderObject.PPROT_HandleStatusMessageHandlerCallback(value1, value2, value3, value4);
        }));
        private static AdminTaskCallbackFunc m_PPROT_AdminTaskCallbackFunc = (new AdminTaskCallbackFunc((value1) =>
        {
            PPROT_AdminTaskCallback(value1);
        }));
        /// <summary>
        /// These fields are shared by all encoder instances and separate from the decoder's, so
        /// Init or DeInit on an encoder leaves decoder callbacks untouched.
        /// </summary>
        private static IShowMessageHandler m_pShowMessageHandler = null;
        private static IStatusProgressMessagehandler m_pStatusProgressMessageHandler = null;
        private static IGetCancelMessageHandler m_pGetCancelMessageHandler = null;
        private static IAdminTaskCallbackMessageHandler _pAdminTaskCallbackMessageHandler = null;
        #endregion privprot

    }

}
