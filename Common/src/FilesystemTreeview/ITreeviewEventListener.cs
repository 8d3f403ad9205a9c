/*
 * Callbacks that receive tree view item selection and click notifications.
 */
namespace Common.FilesystemTreeview{
  public interface ITreeviewEventListener{
    void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx);
    void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx);
  }
}
