using Uri = Peru.Uri;

namespace PrivacyProtector.wizard.controls
{
	/// <summary>
	/// The list of a folder's contents on the file selection page.
	/// </summary>
	interface IFileListBox
	{
		/// <summary>
		/// Shows the contents of folder, file first if it lies there; false when nothing changed.
		/// </summary>
		bool SetCurrentFolderUri(Uri folder, Uri file);
	}
}
