using System.Windows;
using System.Windows.Controls;

namespace Common.FilesystemTreeview
{
    #region TreeViewItemTemplateSelector

    /// <summary>
    /// Selects the correct templates for the <see cref="TreeView"/>
    /// </summary>
    public class TreeViewItemTemplateSelector : DataTemplateSelector
    {
        #region DataTemplateSelector Members

        /// <summary>
        /// Returns the template to use for this "Data Context"
        /// </summary>
        /// <param name="item">The item to view</param>
        /// <param name="container">This container</param>
        /// <returns>the Template to use based on the provided data context</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The container must be a FrameworkElement, and both keys must be found by walking up
            // its resource tree; FindResource throws when a key is missing.
            var element = (FrameworkElement)container;
            // The loading placeholder is checked first so that it gets its own template while
            // children are still being fetched.
            if (item is TreeViewItemLoading)
            {
                return (DataTemplate)element.FindResource("loadingTemplate");
            }

            if (item is TreeViewItemEx)
            {
                return (DataTemplate)element.FindResource("dataTemplate");
            }

            // Any other item falls back to the base selector, which returns no template.
            return base.SelectTemplate(item, container);
        }

        #endregion
    }

    #endregion
}
