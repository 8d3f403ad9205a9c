/*
 * Adds nothing to WizardBaseData that the clean worker relies on. The registry prefix is not kept,
 * Check always returns true and both default-value methods are empty, so all shared state lives in
 * the base class.
 */
using System.ComponentModel;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.Interop.classes.adminTasksCallbacks;
using PrivacyProtector.Interop.classes.tasks;

namespace PrivacyProtector.wizard.classes
{
	[System.ComponentModel.DesignerCategory("Code")]
	public class CleanSystemData : WizardBaseData
	{
		public CleanSystemData(string sRegistryPrefix)
		{
		}

		public bool Check()
		{			
			return true;
		}

		public void InitDefaultValues()
		{
		}

		public void StoreDefaultValues()
		{
		}
	}
}
