/*
 * Declares a three-stage progress value and the delegate through which an abortable wizard page
 * reports that stage together with its wizard.
 */
using System.Windows;
using Common.Wizard.Interfaces;

namespace PrivacyProtector.wizard.classes
{
	public class Constants
	{
		public enum ProgressState
		{
			None = 0,
			InProgress = 1,
			Finished = 2
		}
		public delegate void OnProgressHandler(IWizard wizard, IAbortableWizardPage sender, ProgressState state);
	}
}
