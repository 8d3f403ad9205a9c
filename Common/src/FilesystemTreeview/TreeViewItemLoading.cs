/*
 * A TreeViewItemEx subclass with one constructor that always passes two nulls and an empty string
 * to the base.
 */
namespace Common.FilesystemTreeview
{
    public class TreeViewItemLoading : TreeViewItemEx
    {
        public TreeViewItemLoading()
            : base(null, null, "")
        {
        }
    }
}
