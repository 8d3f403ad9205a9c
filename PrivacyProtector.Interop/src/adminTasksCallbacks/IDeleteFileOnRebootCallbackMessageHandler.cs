/*
 * Declares one callback method that implementers use to receive a file URI string.
 */
using System;

namespace PrivacyProtector.Interop.classes.adminTasksCallbacks

{
    public interface IDeleteFileOnRebootCallbackMessageHandler
    {
        void HandleDelayFileToReboot(String sFileUri);
    }
}
