/*
 * Contract for the application shell. It tracks child forms, opens forms and a device's FTP
 * client, logs messages, and hands out menu commands for each extension site.
 */
using BelsaNex;
using System.Windows.Forms;
using BelsaNex.Util;
using BelsaNex.ViewModels;

namespace BelsaNex.Services
{
    public interface IShellService
    {
        event FormClosingEventHandler EventShellClosing;
        void OnChildFormClosed(Form f);
        void OpenFTPClient(TechDevice device);
        void OpenForm(Form form);
        void ShowLogMessage(EventSeverityLevel level, string msg);
        UICommand<ToolStripMenuItem> GetUICommand(ShellMenuExtentionSites site);
    }

    public enum ShellMenuExtentionSites
    {
        File,
        New,
        Open,
        Save,
        SaveAs,
        Close
    }
}
