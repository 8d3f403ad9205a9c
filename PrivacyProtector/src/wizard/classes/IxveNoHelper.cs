using System;
using Ash_Inet;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// Licence state and online-service menu calls, both through the online-service library
    /// (Ash_Inet2). A version that the library doesn't report as full (1) is a trial.
    /// </summary>
    public static class IxveNoHelper
    {
        public enum VersionFeatures
        {
            TRIAL,
            FULL
        }

        public delegate void OnIxveNoLicenseChangeEventHandler();

        /// <summary>
        /// Raised when the registration state may have changed (after the online checks).
        /// </summary>
        public static event OnIxveNoLicenseChangeEventHandler OnIxveNoLicenseChange;

        public static VersionFeatures GetVersionFeatures()
        {
            return Ash_Inet2.ainet_RegistrationManagerIsFullVersion() == 1 ? VersionFeatures.FULL : VersionFeatures.TRIAL;
        }

        public static bool IsTrial()
        {
            return GetVersionFeatures() != VersionFeatures.FULL;
        }

        /// <summary>
        /// Days left of the trial as the registration manager counts them; 0 when it has ended.
        /// </summary>
        public static int GetTrialDaysLeft()
        {
            return Math.Max(0, Ash_Inet2.ainet_RegistrationManagerGetTrialDaysLeft());
        }

        /// <summary>
        /// True for the OEM variant, which is not sold on: it shows no buy offers.
        /// </summary>
        public static bool IsVNR()
        {
            return (int)Codeman.VersionState <= (int)CodemanLite.VARIANT.OEM;
        }

        public static void fireIxveNoRegistrationUpdateHandler()
        {
            if (OnIxveNoLicenseChange != null)
                OnIxveNoLicenseChange();
        }

        public static Ash_Inet2.AinetResult ExecuteIxveNoMenuID(Ash_Inet2.AinetMenuID menuID)
        {
            log.Info("AinetMenuID: " + menuID);

            // Buy Now is diverted to the browser with the menu's position parameter and never
            // reaches the general processing below.
            if (menuID == Ash_Inet2.AinetMenuID.AMID_BUYNOW)
            {
                return ExecuteIxveNoMenuIdBuyNow("x-pos=ai_menu");
            }

            Ash_Inet2.AinetResult result = Ash_Inet2.ainet_ProcessMenuItem(
                                                           MainWindow.Instance.IxveNoInteropWindow.EnsureHandle(),
                                                           (Int32)menuID);
            return result;
        }

        public static Ash_Inet2.AinetResult ExecuteIxveNoMenuIdBuyNow(string sPosParam)
        {
            IxveNoManager.OpenWebTargetInBrowser2("buynow", sPosParam);

            Ash_Inet2.AinetResult result = Ash_Inet2.ainet_ProcessMenuItem(
                                                           MainWindow.Instance.IxveNoInteropWindow.EnsureHandle(),
                                                           (Int32)Ash_Inet2.AinetMenuID.AMID_BUYORDER);
            return result;
        }

        /// <summary>
        /// Opens the target of the in-app message with the given index.
        /// </summary>
        public static Ash_Inet2.AinetResult ExecuteIxveNoInAppMessageIndex(int index)
        {
            log.Info("In-app message: " + index);
            IxveNoManager.OpenWebTargetInBrowser2(IxveNoManager.GetInAppMessageName(index), "x-pos=service_inapp_message");
            return Ash_Inet2.AinetResult.NO_REGISTRATION_UPDATE;
        }

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    }
}
