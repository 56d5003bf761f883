// Part of the stand-in for the EnterpriseDT.Net.Ftp.Forms controls (edtFTPnet/PRO): the context menu
// items whose Index the designer code sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary> A context menu item of the FTP controls, placed by <see cref="Index"/>. </summary>
    public class FTPMenuItem : MenuItem
    {
        private int _position;
        private ContextMenu _menu;
        private IList<FTPMenuItem> _group;

        internal FTPMenuItem(string text, int position, EventHandler onClick)
            : base(text, onClick)
        {
            _position = position;
        }

        /// <summary> Position in the context menu, counted among the shown items; -1 leaves the item out. </summary>
        public new int Index
        {
            get { return _position; }
            set
            {
                _position = value;
                Arrange();
            }
        }

        /// <summary> A context menu holding the items, in the order of their positions. </summary>
        internal static ContextMenu CreateMenu(params FTPMenuItem[] items)
        {
            var menu = new ContextMenu();
            foreach (FTPMenuItem item in items)
            {
                item._menu = menu;
                item._group = items;
            }
            items[0].Arrange();
            return menu;
        }

        private void Arrange()
        {
            if (_menu == null)
            {
                return;
            }
            _menu.MenuItems.Clear();
            foreach (FTPMenuItem item in _group.Where(i => i._position >= 0).OrderBy(i => i._position))
            {
                _menu.MenuItems.Add(item);
            }
        }
    }
}
