/*
 * Provides the base for breadcrumb items. Each item forwards its mouse-down as an item event. On
 * request it rebuilds its context menu by clearing it and passing it, with the parent and the
 * item, to PopulateContextMenu subscribers. It opens the menu only when those subscribers added
 * entries.
 */
using System;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    public class BreadCrumbControlPopulateListArgs : RoutedEventArgs
    {
        public BreadCrumbControlPopulateListArgs(BreadCrumbControl parent, BreadCrumbControlItem item, ContextMenu menu)
        {
            ContextMenu = menu;
            Parent = parent;
            Item = item;
        }

        public BreadCrumbControlItem Item { get; set; }
        public BreadCrumbControl Parent { get; set; }
        public ContextMenu ContextMenu { get; set; }
    }

    public class BreadCrumbControlItem : UserControl
    {
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public delegate void BreadCrumbControlItemPopulateHandler(BreadCrumbControlItem sender, BreadCrumbControlPopulateListArgs args);
        public delegate void BreadCrumbControlItemMouseDownEventHandler(BreadCrumbControlItem sender);

        /// <summary>
        /// The owning control, passed on in the populate arguments so handlers know which
        /// breadcrumb the item belongs to.
        /// </summary>
        BreadCrumbControl parent = null;

        public event BreadCrumbControlItemPopulateHandler PopulateContextMenu = null;
        public event BreadCrumbControlItemMouseDownEventHandler MouseDownEventHandler = null;

        public BreadCrumbControlItem(BreadCrumbControl parent)
        {
            this.parent = parent;
            // Every mouse button press on the item is forwarded as MouseDownEventHandler, with no
            // check of which button was pressed.
            MouseDown += new MouseButtonEventHandler(onMouseDown);
        }

        protected void ClearContextMenu()
        {
            this.ContextMenu = null;
        }

        protected void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MouseDownEventHandler != null) MouseDownEventHandler(this);
        }

        protected void fireOnContextMenu()
        {
            // The existing menu is reused but emptied, so entries from an earlier opening do not
            // pile up.
            if (this.ContextMenu == null) this.ContextMenu = new ContextMenu();
            this.ContextMenu.Items.Clear();
            var args = new BreadCrumbControlPopulateListArgs(parent, this, this.ContextMenu);
            // Handlers fill the same ContextMenu instance held in the arguments, so their items
            // land in this item's menu.
            if (PopulateContextMenu != null) PopulateContextMenu(this, args);
            try
            {
                // An empty menu is not opened; a failure to open is logged and not rethrown.
                if (this.ContextMenu.HasItems) this.ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }
    }
}
