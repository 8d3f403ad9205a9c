using System;
using System.Collections.Generic;
using Microsoft.Win32;
using PrivacyProtector.Interop.classes.tasks;

namespace PrivacyProtector.Interop.classes
{
    /// <summary>
    /// Runs the tasks that the engine handed over through the AdminTask callbacks: deleting the files
    /// it could not delete itself and its registry operations.
    /// </summary>
    public static class PPAdminTools
    {
        /// <summary>
        /// Runs every task, also after one failed. Returns 0 when all succeeded and -1 otherwise.
        /// </summary>
        public static int RunAdminTasks(List<AdminTask> tasks)
        {
            int nResult = 0;
            foreach (AdminTask task in tasks)
            {
                try
                {
                    if (task is FileDeletionTask)
                    {
                        string sPath = Peru.Pathes.UriToNativePath(((FileDeletionTask)task).FileUri);
                        if (System.IO.Directory.Exists(sPath))
                            System.IO.Directory.Delete(sPath);
                        else
                            System.IO.File.Delete(sPath);
                    }
                    else if (task is RegistryAccessTask)
                    {
                        RunRegistryTask((RegistryAccessTask)task);
                    }
                }
                catch (Exception)
                {
                    nResult = -1;
                }
            }
            return nResult;
        }

        /// <summary>
        /// The task's Uri names the key with its root, e.g. HKEY_LOCAL_MACHINE\Software\Name. The
        /// registry exists on Windows only; elsewhere the call throws and the task fails.
        /// </summary>
        private static void RunRegistryTask(RegistryAccessTask task)
        {
            string sKey = task.Uri.ToString().Replace('/', '\\');
            switch (task.OperationType)
            {
                case RegistryAccessTask.OperationTypeEnum.WriteDwordValue:
                    Registry.SetValue(sKey, task.ValueName, task.DwordValue, RegistryValueKind.DWord);
                    break;
                case RegistryAccessTask.OperationTypeEnum.WriteStringValue:
                    Registry.SetValue(sKey, task.ValueName, task.StringValue, RegistryValueKind.String);
                    break;
                case RegistryAccessTask.OperationTypeEnum.DeleteValue:
                    int nSlash = sKey.IndexOf('\\');
                    RegistryKey root = sKey.StartsWith("HKEY_LOCAL_MACHINE") ? Registry.LocalMachine
                        : sKey.StartsWith("HKEY_CLASSES_ROOT") ? Registry.ClassesRoot
                        : sKey.StartsWith("HKEY_USERS") ? Registry.Users : Registry.CurrentUser;
                    using (RegistryKey key = root.OpenSubKey(sKey.Substring(nSlash + 1), true))
                    {
                        key?.DeleteValue(task.ValueName, false);
                    }
                    break;
            }
        }
    }
}
