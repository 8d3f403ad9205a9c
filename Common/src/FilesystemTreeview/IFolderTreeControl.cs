/*
 * Contract for a folder tree control that selects folders or nodes by URI or tree node, reports
 * the selected folder and refreshes.
 */
namespace Common.FilesystemTreeview{
  public interface IFolderTreeControl : System.IDisposable{
    bool SelectFolder(Peru.Uri uri);
    bool SelectTreeNode(TreeViewItemEx treeNode);
    Peru.Uri GetSelectedFolder();
    int Refresh();
  }
}
