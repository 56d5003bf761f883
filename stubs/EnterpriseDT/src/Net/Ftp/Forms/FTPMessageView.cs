// Part of the stand-in for the EnterpriseDT.Net.Ftp.Forms controls (edtFTPnet/PRO): what the log view
// and the command view share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary>
    /// A list of text lines from a connection, newest last, with a context menu. The menu item
    /// names follow the designer code that sets them: MenuItemUpload is "Clear", MenuItemDownload
    /// is "Copy" (the selected lines to the clipboard).
    /// </summary>
    public abstract class FTPMessageView : ListBox
    {
        #region Fields

        private const int MAX_LINES = 5000;

        private SecureFTPConnection _connection;
        private readonly List<string> _heldLines = new List<string>();

        #endregion

        protected FTPMessageView()
        {
            SelectionMode = SelectionMode.MultiExtended;
            IntegralHeight = false;
            MenuItemUpload = new FTPMenuItem("Clear", 0, (sender, e) => Clear());
            MenuItemDownload = new FTPMenuItem("Copy", 1, (sender, e) => CopySelection());
            MenuItemFreeze = new FTPMenuItem("Freeze", 2, (sender, e) => SetFrozen(!MenuItemFreeze.Checked));
            MenuItemSelectAll = new FTPMenuItem("Select All", 3, (sender, e) => SelectAll(true));
            MenuItemClearSelection = new FTPMenuItem("Clear Selection", 4, (sender, e) => SelectAll(false));
            ContextMenu = FTPMenuItem.CreateMenu(MenuItemUpload, MenuItemDownload, MenuItemFreeze, MenuItemSelectAll, MenuItemClearSelection);
        }

        #region Properties

        public SecureFTPConnection Connection
        {
            get { return _connection; }
            set
            {
                if (_connection != null)
                {
                    Unsubscribe(_connection);
                }
                _connection = value;
                if (_connection != null)
                {
                    Subscribe(_connection);
                }
            }
        }

        /// <summary> Empties the view. </summary>
        public FTPMenuItem MenuItemUpload { get; private set; }

        /// <summary> Copies the selected lines. </summary>
        public FTPMenuItem MenuItemDownload { get; private set; }

        /// <summary> Holds new lines back until unfrozen. </summary>
        public FTPMenuItem MenuItemFreeze { get; private set; }

        public FTPMenuItem MenuItemSelectAll { get; private set; }
        public FTPMenuItem MenuItemClearSelection { get; private set; }

        #endregion

        #region Lines

        /// <summary> Removes every line, held ones too. </summary>
        public void Clear()
        {
            _heldLines.Clear();
            Items.Clear();
        }

        protected abstract void Subscribe(SecureFTPConnection connection);
        protected abstract void Unsubscribe(SecureFTPConnection connection);

        /// <summary> Adds a line; may be called from any thread. </summary>
        protected void AddLine(string line)
        {
            FormsHelper.RunOnUI(this, () =>
            {
                if (MenuItemFreeze.Checked)
                {
                    _heldLines.Add(line);
                }
                else
                {
                    AppendLines(new[] { line });
                }
            });
        }

        private void AppendLines(IEnumerable<string> lines)
        {
            BeginUpdate();
            foreach (string line in lines)
            {
                Items.Add(line);
            }
            while (Items.Count > MAX_LINES)
            {
                Items.RemoveAt(0);
            }
            EndUpdate();
            TopIndex = Math.Max(0, Items.Count - 1);
        }

        private void SetFrozen(bool frozen)
        {
            MenuItemFreeze.Checked = frozen;
            if (!frozen)
            {
                AppendLines(_heldLines);
                _heldLines.Clear();
            }
        }

        private void CopySelection()
        {
            if (SelectedItems.Count > 0)
            {
                Clipboard.SetText(string.Join(Environment.NewLine, SelectedItems.Cast<string>()));
            }
        }

        private void SelectAll(bool selected)
        {
            BeginUpdate();
            for (int i = 0; i < Items.Count; i++)
            {
                SetSelected(i, selected);
            }
            EndUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (_connection != null))
            {
                Unsubscribe(_connection);
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
