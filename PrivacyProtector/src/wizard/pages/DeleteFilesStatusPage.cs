using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.pages
{
	/// <summary>
	/// Status page of the secure-delete wizard: runs the delete of the selected items.
	/// </summary>
	public class DeleteFilesStatusPage : CryptingStatusPage
	{
		public DeleteFilesStatusPage(DeleteFileData data) : base(data)
		{
			BackgroundWorker = new DeleteFilesBackgroundWorker(data);
		}

		protected override Peru.Uri ResultFolder
		{
			get { return null; }
		}
	}
}
