/*
 * Wraps the native library named in Constants as a process-wide singleton for startup and
 * shutdown, settings storage, file queries, secure deletion and creating encoder, decoder and
 * cleaner objects. Most methods forward directly to a matching PPROT_ import. Along the way they
 * turn bool into 1 or 0 and Peru.Uri into a string, and pass returned native strings through
 * PPBase.getStringFromIntPtr, which also frees them. Delete operations put the caller's progress
 * handler in a static field for the length of the native call, so the static callback delegate can
 * route progress to it. OnWindowShown keeps a helper for the window until DeInit clears it.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivacyProtector.Interop.classes
{
    public class PPApp
    {
        /// <summary>
        /// Private, so instances come only from Instance; it also clears the static delete progress
        /// handler.
        /// </summary>
        private PPApp()
        {            
            m_pDeleteProgressHandler = null;
        }

        /// <summary>
        /// The layout must match the native features struct byte for byte: Pack = 1 leaves no
        /// padding, so the managed size is 4 + 7 × 1 = 11 bytes. Each flag is a single byte rather
        /// than bool, so its marshaled size is fixed at one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct FeaturesStruct
        {
            /// <summary>
            /// Features sets this to the managed struct size before the native call and checks it
            /// again after.
            /// </summary>
            public int nStructSize;
            public byte bEnableEncrypt;
            public byte bEnableEncryptAndBurn;
            public byte bEnableEncryptAndMail;
            public byte bEnableDecrypt;
            public byte bEnableSecureDelete;
            public byte bEnableSecurityKey;
            public byte bEnableCleanSystem;
        }

        public int BeforeStartup(int nSpecialAction, string sCommand)
        {
            return PPROT_BeforeStartup(nSpecialAction, sCommand);
        }

        public int Init_LogFiles(string sApplicationName, string sLogFile, string sCrashLogfile)
        {
            return PPROT_Init_LogFileHandlershandlers(sApplicationName, sLogFile, sCrashLogfile);
        }

        public int Init_Startup()
        {
            return PPROT_Init_Startup();
        }

        public void DeInit()
        {
            PPROT_DeInit();
            // Dropped after native shutdown; OnWindowShown creates a new one if a window is shown
            // again.
            m_ixveNoWindowInteropHelper = null;
        }

        public int Init_GUI(string sApplicationName, string sProductNumber, string sUpdateVersionShort, bool bIsBeta, string sWindowsRegistryKey, string sCurrentLanguageId)
        {            
            // The native side takes the beta flag as an int, 1 or 0.
            return PPROT_Init_GUI(sApplicationName, sProductNumber, sUpdateVersionShort, bIsBeta ? 1 : 0, sWindowsRegistryKey, sCurrentLanguageId);
        }

        public void ChangeLanguage(string sCurrentLanguageId)
        {
            PPROT_ChangeLanguage(sCurrentLanguageId);
        }

        public int OnWindowShown(System.Windows.Window window)
        {
            // Kept in a field so the helper for this window lives until DeInit.
            m_ixveNoWindowInteropHelper = new System.Windows.Interop.WindowInteropHelper(window);
            // EnsureHandle creates the window's HWND if it does not exist yet, so native code
            // receives a real handle even if this runs before the window is displayed.
            IntPtr handle = m_ixveNoWindowInteropHelper.EnsureHandle();            
            return PPROT_OnWindowShown(handle);
        }


        public void OnBeforeEnd()
        {

        }

        public Peru.Uri LoadUri(string sName, Peru.Uri uDefault)
        {
            // Uris are kept as native path strings under the same name StoreUri writes. The
            // default is converted to a native path for the lookup, and the returned string is
            // converted back to a Uri.
            return Peru.Pathes.NativePathToUri(LoadString(sName, Peru.Pathes.UriToNativePath(uDefault)));
        }

        public void StoreUri(string sName, Peru.Uri value)
        {
            PPROT_StoreString(sName, Peru.Pathes.UriToNativePath(value));
        }

        public void StoreString(string sName, string sValue)
        {
            PPROT_StoreString(sName, sValue);
        }


        public string LoadString(string sName, string sDefault)
        {
            // The native string is copied and then released by getStringFromIntPtr, so the pointer
            // is not used again.
            return PPBase.getStringFromIntPtr(PPROT_LoadString(sName, sDefault));
        }
        public bool LoadBool(string sName, bool bDefault)
        {
            // Booleans share the int store: true is saved as 1 and false as 0. Any nonzero stored
            // value loads as true, so a stored 5 also reads as true.
            return (PPROT_LoadInt(sName, bDefault ? 1 : 0) != 0);
        }

        public void StoreBool(string sName, bool bValue)
        {
            PPROT_StoreInt(sName, bValue ? 1 : 0);
        }

        public void StoreInt(string sName, Int32 nValue)
        {
            PPROT_StoreInt(sName, nValue);
        }


        public Int32 LoadInt(string sName, Int32 nDefault)
        {
            return PPROT_LoadInt(sName, nDefault);
        }

        public void StoreInt64(string sName, Int64 nValue)
        {
            PPROT_StoreInt64(sName, nValue);
        }


        public Int64 LoadInt64(string sName, Int64 nDefault)
        {
            return PPROT_LoadInt64(sName, nDefault);
        }

        public void StoreSystemString(string sName, string sValue)
        {
            PPROT_StoreSystemString(sName, sValue);
        }

        public string LoadSystemString(string sName, string sDefault)
        {
            return PPBase.getStringFromIntPtr(PPROT_LoadSystemString(sName, sDefault));
        }

        public bool IsOsItem(Peru.Uri uri)
        {
            // A null uri throws at ToString before native code is reached; a nonzero native result
            // means true.
            return (PPROT_IsOsItem(uri.ToString()) != 0);
        }

        public bool IsEncryptedFile(Peru.Uri uri)
        {
            // With no MarshalAs on the return, the native bool result is marshaled as a 4-byte
            // Win32 BOOL.
            return PPROT_IsEncryptedFile(uri.ToString());
        }

        public bool IsFileOnReadOnlyMedium(Peru.Uri uri)
        {
            // Unlike IsOsItem and IsEncryptedFile, a null uri answers false here without calling
            // native code.
            if (uri == null)
            {
                return false;
            }
            return PPROT_IsFileOnReadOnlyMedium(uri.ToString());

        }

        public string GetFileExtensionSave()
        {
            return PPBase.getStringFromIntPtr(PPROT_GetFileExtensionSave());
        }

        public string GetFileExtensionsLoad()
        {
            return PPBase.getStringFromIntPtr(PPROT_GetFileExtensionsLoad());
        }

        public void ShowHelp(string sCurrentLanguageId, string sHelpTopic)
        {
            PPROT_ShowHelp(sCurrentLanguageId,sHelpTopic);
        }

        public int UpdateContextMenuEntries(string sCaption)
        {
            return PPROT_UpdateContextMenuEntries(sCaption);
        }

        public PPEncoderObject.PassStrength GetPasswordStrength(string sPassword, PPEncoderObject.PassType passwordType)
        {
            // Null or empty passwords are rated StrengthWeak locally, so native code sees only
            // non-empty input from this method. The native int is cast directly to PassStrength,
            // so both sides must share the same numbering.
            if (sPassword == null || sPassword.Length == 0)
            {
                return PPEncoderObject.PassStrength.StrengthWeak;
            }
            return (PPEncoderObject.PassStrength)PPROT_GetPasswordStrength(sPassword, (int)passwordType);
        }

        public int StartSystemRestore()
        {
            return PPROT_StartSystemRestore();
        }

        /// <summary>
        /// get ADAV Pointer
        /// </summary>
        static public IntPtr ADAV_Ptr
        {
            get 
            {
                // Initialized on first read and cached in adavPtr. If PPROT_InitAdav returns
                // IntPtr.Zero, nothing is cached and the next read calls it again. Nothing in this
                // class changes adav_extendedSearch, so the call passes false.
                if (adavPtr == IntPtr.Zero)
                {
                    adavPtr = PPROT_InitAdav(adav_extendedSearch);
                }
                return adavPtr;
            }
        }

        public PPEncoderObject CreateEncoderObject()
        {
            IntPtr pInstance = PPROT_CreateEncoderObject();
            // A zero pointer means native creation failed, and it is reported as null rather than
            // wrapped.
            if (pInstance == IntPtr.Zero)
            {
                return null;
            }

            PPEncoderObject c = new PPEncoderObject(pInstance);
            // if pointer not valid return null
            if (c == null)
            {
                return null;
            }

            return c;
        }

        public PPDecoderObject CreateDecoderObject()
        {
            IntPtr pInstance = PPROT_CreateDecoderObject();
            if (pInstance == IntPtr.Zero)
            {
                return null;
            }

            PPDecoderObject c = new PPDecoderObject(pInstance);
            // if pointer not valid return null
            if (c == null)
            {
                return null;
            }

            return c;
        }

        /// <summary>
        /// Winapi selects the platform default, stdcall on 32-bit Windows, which native code must
        /// use when calling back. The arguments are the delete state, a native string pointer that
        /// may be zero, and a progress value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        delegate int DeleteProgressHandlerCallbackFunc(int nDeleteState, IntPtr sFileName, double fValue);
        /// <summary>
        /// Held in a static field so the garbage collector cannot reclaim the delegate while native
        /// code still holds the function pointer made from it.
        /// </summary>
        private static DeleteProgressHandlerCallbackFunc m_PPROT_DeleteProgressHandlerCallbackFunc = (value1, value2, value3) => PPROT_DeleteProgressCallback(value1, value2, value3);

        /// <summary>
        /// Shared by every delete call: it is set just before the native delete and cleared right
        /// after, so callbacks outside that span find null.
        /// </summary>
        private static IDeleteProgressHandler m_pDeleteProgressHandler = null;

        /// <summary>
        /// Called from native code during a delete. With a handler set, the name pointer becomes a
        /// string (empty if the pointer is zero) and is released, and the state is cast to
        /// DeleteStatustype. The handler's return value then goes back to native code; with no
        /// handler set, the result is -1.
        /// </summary>
        static int PPROT_DeleteProgressCallback(int nDeleteState, IntPtr sFileName, double fValue)
        {
            if (m_pDeleteProgressHandler != null)
            {
                String sFile = "";
                if (sFileName != IntPtr.Zero)
                {
                    sFile = PPBase.getStringFromIntPtr(sFileName);
                }
                return m_pDeleteProgressHandler.UpdateDeletionProgress((DeleteStatustype)nDeleteState, sFile, fValue);
            }
            if (sFileName != IntPtr.Zero)
            {
                // Without a handler the name is only released.
                PPBase.getStringFromIntPtr(sFileName);
            }
            return -1;
        }

        public int HandleDeleteFile(Peru.Uri uri, bool bWipeFile, bool bCanDeferToReboot, IDeleteProgressHandler pProgressHandler)
        {
            // The handler must be in place before the native call, because progress callbacks made
            // during it read the static field.
            m_pDeleteProgressHandler = pProgressHandler;
            int nRet = PPROT_HandleDeleteFile(uri.ToString(), bWipeFile ? 1 : 0, bCanDeferToReboot ? 1 : 0, m_PPROT_DeleteProgressHandlerCallbackFunc);
            // Cleared so a later callback, or a later delete without a handler, cannot reach this
            // caller's handler.
            m_pDeleteProgressHandler = null;
            return nRet;
        }

        public int HandleDeleteFolder(Peru.Uri uri, bool bDeleteNonemptyFolder, bool bRenameFirst, bool bCanDeferToReboot, IDeleteProgressHandler pProgressHandler)
        {
            m_pDeleteProgressHandler = pProgressHandler;
            int nRet = PPROT_HandleDeleteFolder(uri.ToString(), bDeleteNonemptyFolder?1:0, bRenameFirst?1:0, bCanDeferToReboot ? 1 : 0, m_PPROT_DeleteProgressHandlerCallbackFunc);
            m_pDeleteProgressHandler = null;
            return nRet;
        }

        public int TryCreatePasswordFile(Peru.Uri uri)
        {
            return PPROT_TryCreatePasswordFile(uri.ToString());
        }

        public PPCleanerAppObject CreateCleanerAppObject()
        {

            IntPtr pInstance = PPROT_CreateCleanerAppObject();
            if(pInstance == IntPtr.Zero)
            {
                return null;
            }

            PPCleanerAppObject c = new PPCleanerAppObject(pInstance);
            // if pointer not valid return null
            if (c == null)
            {
                return null;
            }
            
            return c;
        }

        public FeaturesStruct Features
        {
            get
            {
                FeaturesStruct res = new FeaturesStruct();
                // Tells native code the managed size, 11 bytes with Pack = 1, before it fills the
                // struct.
                res.nStructSize = Marshal.SizeOf(res);
                int nFeaturesSuccessfullyLoaded = PPROT_fillFeatures(ref res);

                // A zero return means native code did not fill the struct. The next check throws
                // if native code wrote back a size other than the managed one, for example 12
                // against 11.
                if (nFeaturesSuccessfullyLoaded == 0)
                {
                    throw new Exception("could not fill features struct. Maybe the structsize is different to the native part?");
                }
                if (res.nStructSize != Marshal.SizeOf(res))
                {
                    throw new Exception("struct sizes for features does not match");
                }
                return res;
            }
        }

        public bool IsTaskRegistered
        {
            get
            {
                // A nonzero native result means the task is registered.
                return (PPROT_isTaskRegistered() != 0);
            }
        }

        public void RegisterWeeklyTask()
        {
            PPROT_registerWeeklyTask();
        }

        public void RemoveWeeklyTask()
        {
            PPROT_removeWeeklyTask();
        }

        #region Singleton

        private static PPApp _instance;

        /// <summary>
        /// Created lazily on first read; with the private constructor, this is the only way to get
        /// a PPApp.
        /// </summary>
        public static PPApp Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PPApp();
                }
                return _instance;
            }
        }
        #endregion Singleton

        #region Logging

        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        #endregion Logging

        #region interop

        /// <summary>
        /// Imports without an explicit CallingConvention use the platform default Winapi, which is
        /// the same as the StdCall ones on Windows. Strings go out as UTF-16 LPWStr, and the IntPtr
        /// string results used in this class are copied and freed through
        /// PPBase.getStringFromIntPtr.
        /// </summary>
        [DllImport(Constants.DllName)]
        static extern int PPROT_fillFeatures(ref FeaturesStruct pFeaturesStruct);

        [DllImport(Constants.DllName)]
        static extern int PPROT_BeforeStartup(int nAction, [MarshalAs(UnmanagedType.LPWStr)] string sCommand);

        [DllImport(Constants.DllName)]
        static extern int PPROT_Init_LogFileHandlershandlers([MarshalAs(UnmanagedType.LPWStr)] string sApplicationName, [MarshalAs(UnmanagedType.LPWStr)] string sLogFile, [MarshalAs(UnmanagedType.LPWStr)] string sCrashLogfile);

        [DllImport(Constants.DllName)]
        static extern void PPROT_DeInit();

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern int PPROT_Init_GUI([MarshalAs(UnmanagedType.LPWStr)] string sApplicationName, [MarshalAs(UnmanagedType.LPWStr)] string sProductNumber, [MarshalAs(UnmanagedType.LPWStr)] string sUpdateVersionShort, int nIsBeta, [MarshalAs(UnmanagedType.LPWStr)] string sWindowsRegistryKey, [MarshalAs(UnmanagedType.LPWStr)] string sCurrentLanguageId);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern int PPROT_ChangeLanguage([MarshalAs(UnmanagedType.LPWStr)] string sCurrentLanguageId);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern int PPROT_Init_Startup();

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern int PPROT_OnWindowShown(IntPtr MainWindowHandle);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern int PPROT_IsOsItem([MarshalAs(UnmanagedType.LPWStr)] string sUri);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern bool PPROT_IsEncryptedFile([MarshalAs(UnmanagedType.LPWStr)] string sUri);
               
        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern bool PPROT_IsFileOnReadOnlyMedium([MarshalAs(UnmanagedType.LPWStr)] string sUri);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern void PPROT_StoreString([MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sValue);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern IntPtr PPROT_LoadString([MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sDefault);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern void PPROT_StoreInt([MarshalAs(UnmanagedType.LPWStr)] string sName, Int32 nValue);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern Int32 PPROT_LoadInt([MarshalAs(UnmanagedType.LPWStr)] string sName, Int32 nDefault);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern void PPROT_StoreInt64([MarshalAs(UnmanagedType.LPWStr)] string sName, Int64 nValue);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern Int64 PPROT_LoadInt64([MarshalAs(UnmanagedType.LPWStr)] string sName, Int64 nDefault);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern void PPROT_StoreSystemString([MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sValue);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern IntPtr PPROT_LoadSystemString([MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sDefault);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern IntPtr PPROT_LoadStaticString([MarshalAs(UnmanagedType.LPWStr)] string sName, [MarshalAs(UnmanagedType.LPWStr)] string sDefault);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern IntPtr PPROT_GetFileExtensionsLoad();

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern int PPROT_StartSystemRestore();

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern IntPtr PPROT_GetFileExtensionSave();

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern int PPROT_ShowHelp([MarshalAs(UnmanagedType.LPWStr)] string sCurrentLanguageId, [MarshalAs(UnmanagedType.LPWStr)] string sHelpTopic);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern int PPROT_UpdateContextMenuEntries([MarshalAs(UnmanagedType.LPWStr)] string sCaption);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern IntPtr PPROT_CreateEncoderObject();

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern IntPtr PPROT_CreateDecoderObject();

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern int PPROT_GetPasswordStrength([MarshalAs(UnmanagedType.LPWStr)] string sPassword, Int32 nPasswordType);

        [DllImport(Constants.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr PPROT_InitAdav(bool extendedSearch);

        /// <summary>
        /// Cached pointer behind ADAV_Ptr; zero means it has not been obtained yet.
        /// </summary>
        static private IntPtr adavPtr = IntPtr.Zero;
        static private bool adav_extendedSearch = false;

        /// <summary>
        /// The delegate is marshaled as a native function pointer that stays valid only while the
        /// delegate is alive, which the static field above ensures.
        /// </summary>
        [DllImport(Constants.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int PPROT_HandleDeleteFile([MarshalAs(UnmanagedType.LPWStr)] string sFileUri, int nWipeFile, int nCanDeferToReboot, [MarshalAs(UnmanagedType.FunctionPtr)] DeleteProgressHandlerCallbackFunc DeleteProgressHandlerCallbackPtr);

        [DllImport(Constants.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int PPROT_HandleDeleteFolder([MarshalAs(UnmanagedType.LPWStr)] string sFileUri, int nDeleteNonEmptyFolder, int nRenameFirst, int nCanDeferToReboot, [MarshalAs(UnmanagedType.FunctionPtr)] DeleteProgressHandlerCallbackFunc DeleteProgressHandlerCallbackPtr);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern int PPROT_TryCreatePasswordFile([MarshalAs(UnmanagedType.LPWStr)] string sUri);

        [DllImport(Constants.DllName, ExactSpelling = true)]
        static extern IntPtr PPROT_CreateCleanerAppObject();

        [DllImport(Constants.DllName)]
        static extern void PPROT_registerWeeklyTask();

        [DllImport(Constants.DllName)]
        static extern void PPROT_removeWeeklyTask();

        [DllImport(Constants.DllName)]
        static extern Int32 PPROT_isTaskRegistered();

        #endregion interop

        /// <summary>
        /// Set by OnWindowShown and cleared by DeInit; null before any window has been shown.
        /// </summary>
        System.Windows.Interop.WindowInteropHelper m_ixveNoWindowInteropHelper;
    }
}
