/*
 * Contract for a handler that can refresh a tree view.
 */
namespace Common.FilesystemTreeview{
  public interface ITreeviewActionHandler{
    int Refresh();
  }
}
