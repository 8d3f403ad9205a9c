/*
 * Declares the enums and callback interfaces through which native processing reports back to
 * managed code. The encoder and decoder wrappers store implementations of five of these interfaces
 * in static fields and forward native callbacks to them. Return values from the implementations
 * flow back to the native caller.
 */
using System;
using PrivacyProtector.Interop.classes.tasks;

namespace PrivacyProtector.Interop.classes
{
   public enum CleanerMessageType
    {
        cmt_ObjectCleanEnabled,         
        cmt_UpdateCleanState, 
    }
  
    public enum DeleteStatustype
    {
        dst_UseFileAsStateText = 0,
        dst_wipe = 1,
        dst_delete = 2
    };
    
    /// <summary>
    /// Only cr_ok is positive, cr_notNecassary is zero, and every other member is negative, down to
    /// cr_unknown at -100.
    /// </summary>
    public enum CleanerResult
    {
        cr_unknown = -100,
        cr_AbortedByUser = -5, 
        cr_Error = -4,
        cr_Exception = -3,
        cr_peru_Exception = -2,
        cr_DelayToReboot = -1,
        cr_notNecassary = 0, 
        cr_ok = 1
    };
    
    /// <summary>
    /// Scan states run from 0 to 6 and clean states from 10 to 16, so each clean state is its scan
    /// counterpart plus 10; for example, cs_NewObjectScan is 2 and cs_NewObjectClean is 12.
    /// </summary>
    public enum CleanerState
    {
        cs_BeginScan = 0,
        cs_NewGroupScan = 1,
        cs_NewObjectScan = 2,
        cs_ObjectUpdateScan = 3,
        cs_ObjectEndScan = 4,
        cs_GroupEndScan = 5,
        cs_EndScan = 6,
        cs_BeginClean = 10,
        cs_NewGroupClean = 11,
        cs_NewObjectClean = 12,
        cs_ObjectUpdateClean = 13,
        cs_ObjectEndClean = 14,
        cs_GroupEndClean = 15,
        cs_EndClean = 16
    };
    

    public interface IAdminTaskCallbackMessageHandler
    {
        void HandleTask(AdminTask task);
    }

    public interface ICleanCallbackMessageHandler
    {
        bool IsObjectCleanEnabled(int nUniqueId);
        int UpdateObjectCleanState(int nUniqueId, CleanerResult nResult);
    }
    
    public interface IDeleteProgressHandler
    {
        int UpdateDeletionProgress(DeleteStatustype state, String sActualFileName, Double fValue);
    }
    /// <summary>
    /// The encoder and decoder map true to 1 and false to 0 before returning the value to native
    /// code.
    /// </summary>
    public interface IGetCancelMessageHandler
    {
        bool getCancel();
    }
      
    public interface IShowMessageHandler
    {
        Int32 showMessage(int nButtonType, String sText1, String sText2, int nAdditionalParams);
    }
    public interface IStatusProgressMessagehandler
    {
        Int32 handleStatusProgressMessage(Statustype nType, Double fValue1, Double fValue2, String sText);
    }
    public interface IUpdateStateMessageHandler
    {
        int UpdateObjectProgressState(CleanerState state, int nUniqueId, String sText, Double fValue, int nCount);
    }
    
    /// <summary>
    /// nResult and nPasswordType are passed by reference so the implementation can write values
    /// back to native memory; the decoder copies the returned string into COM task memory and hands
    /// native code a pointer to it.
    /// </summary>
    public interface IWrongPasswordHandler
    {
        String handleWrongPassword(
          ref Int32 nResult,
          ref Int32 nPasswordType,
          String sFileInArchive);
    }
   
}
