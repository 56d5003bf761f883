/*
 * Tests the main shell as the lab fixture opens it: the menu commands, the Configuration view's
 * device search and details, the log, and text documents opened, saved and closed through menu
 * commands. Menu actions go through Shell.GetUICommand, so each test clicks the same strip items a
 * user would. ModalAnswerer supplies the file names and answers for the dialogs these actions
 * raise. Document tests work in fresh temporary directories and close every editor they open,
 * because the whole Lab collection shares the shell and its MDI children.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BelsaNex.Services;
using BelsaNex.TechPoint;
using BelsaNex.Tests.Support;
using BelsaNex.WinForms;
using Xunit;

namespace BelsaNex.Tests.Shell
{
    /// <summary>
    /// The shell as Program.Main opens it: menus, the Configuration view, the log and text
    /// documents.
    /// </summary>
    [Collection("Lab")]
    public class ShellTests
    {
        readonly LabFixture _lab;

        public ShellTests(LabFixture lab)
        {
            _lab = lab;
        }

        FormMain Shell
        {
            get { return _lab.Shell; }
        }

        /// <summary>
        /// Clicks the strip item behind the command, so the command's own click handling runs just
        /// as it does from the menu.
        /// </summary>
        void ClickMenu(ShellMenuExtentionSites site)
        {
            Shell.GetUICommand(site).StripItem.PerformClick();
        }

        SampleTextEditor NewestEditor()
        {
            // Takes the last SampleTextEditor among the MDI children, on the assumption that the
            // most recently opened editor is listed last.
            return Shell.MdiChildren.OfType<SampleTextEditor>().Last();
        }

        static string TempFile(string name)
        {
            // Each call makes its own directory, so tests never share files and one test can
            // delete its directory without touching another's.
            string dir = Path.Combine(Path.GetTempPath(), "belsanex-docs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        SampleTextEditor OpenDocument(ModalAnswerer answerer, string path)
        {
            // The file name must be set before the click, because Open asks for it while the
            // command runs.
            answerer.FileName = path;
            ClickMenu(ShellMenuExtentionSites.Open);
            return NewestEditor();
        }

        [Fact]
        public void ShellOpensWithTheConfigurationViewAndItsMenus()
        {
            Ui.Run(() =>
            {
                Assert.Single(Shell.MdiChildren.OfType<Configuration>());
                // Items with no text are skipped, so only the four named top-level menus are
                // compared, in order.
                Assert.Equal(new[] { "&File", "&View", "&Tools", "&Help" }, Shell.MainMenuStrip.Items.Cast<ToolStripItem>().Where(i => !string.IsNullOrEmpty(i.Text)).Select(i => i.Text));
                foreach (ShellMenuExtentionSites site in Enum.GetValues(typeof(ShellMenuExtentionSites)))
                    Assert.NotNull(Shell.GetUICommand(site));
                Assert.True(Shell.GetUICommand(ShellMenuExtentionSites.New).CanExecute);
                Assert.Equal("Text document", Shell.GetUICommand(ShellMenuExtentionSites.New).StripItem.DropDownItems[0].Text);
            });
        }

        [Fact]
        public void SearchAllListsTheLabUnitsAndShowsTheSelectedOne()
        {
            // The TechPoint answers nothing for a while after a restart: wait until it does.
            Assert.NotNull(_lab.FindTechPoint());
            Ui.Run(() =>
            {
                Configuration configuration = Shell.MdiChildren.OfType<Configuration>().Single();
                // Another PC's search broadcast and a short datagram during the search are no units.
                byte[] otherSearch = TpPacket.Serialize(new TpMsg_InitialBroadcast("-----BEGIN PUBLIC KEY-----").Serialize_Bytes, null);
                using (var otherPc = new UdpClient())
                using (var stranger = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
                using (var searching = new CancellationTokenSource())
                {
                    // Keeps sending both datagrams every 10 ms to the broadcast port until the
                    // search below returns, so they arrive while the search is listening.
                    Task.Run(() =>
                    {
                        while (!searching.IsCancellationRequested)
                        {
                            otherPc.Send(otherSearch, otherSearch.Length, new IPEndPoint(IPAddress.Loopback, TechPointDeviceService.BROADCAST_PORT));
                            stranger.Send(new byte[] { 1, 2, 3 }, 3, new IPEndPoint(IPAddress.Loopback, TechPointDeviceService.BROADCAST_PORT));
                            Thread.Sleep(10);
                        }
                    });
                    // The test expects the search to have finished by the time the click returns,
                    // since the sender is stopped right after.
                    Ui.Find<Button>(configuration, "btnStartSearch").ContextMenuStrip.Items["_menuItemSearchAll"].PerformClick();
                    searching.Cancel();
                }

                ListView list = Ui.Find<ListView>(configuration, "listViewDevices");
                // Only the three lab units are expected, one row each of model, address, MAC and
                // name, and neither extra datagram is listed.
                Assert.Equal(new[]
                {
                    "TechPoint 300|10.77.0.2|00:40:9D:77:00:02|TP-Lab-1",
                    "TechNode 2000|10.77.0.3|00:40:9D:77:00:03|TechNode-1",
                    "TechNode 2000|10.77.0.4|00:40:9D:77:00:04|TechNode-2",
                }, list.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));

                // Selecting a row fills the detail boxes. Each box is named "tbDevice" plus the
                // field, which is how the lookup below builds the names.
                list.Items[0].Selected = true;
                Assert.Equal("Disabled", Ui.Find<TextBox>(configuration, "tbDeviceDHCPMode").Text);

                list.Items[2].Selected = true;
                Assert.Equal(new[] { "10.77.0.4", "00:40:9D:77:00:04", "TechNode-2", "10.77.0.254", "10.77.0.254", "255.255.255.0", "1", "HTTPS (secure)", "1033", "Disabled", "2.6.0.1" },
                    new[] { "IPAddress", "MACAddress", "Name", "DNSAddress", "GatewayAddress", "SubnetMask", "Advisory", "WebProtocol", "VendorID", "DHCPMode", "Version" }
                        .Select(field => Ui.Find<TextBox>(configuration, "tbDevice" + field).Text));
            });
        }

        [Fact]
        public void ServiceEventsReachTheLog()
        {
            Ui.Run(() =>
            {
                // Calling the service directly, with no menu involved, still writes its report to
                // the shell's log box.
                _lab.Resolve<IAddpService>().SearchDevices();

                Assert.Contains("Info: [AddpService]->Found 2 TechNode(s)", Ui.Find<TextBox>(Shell, "_tbLog").Text);
            });
        }

        [Fact]
        public void TextDocumentNewSaveAsCloseOpen()
        {
            string path = TempFile("notes.txt");
            Ui.Run(() =>
            {
                using (var answerer = new ModalAnswerer())
                {
                    Shell.GetUICommand(ShellMenuExtentionSites.New).StripItem.DropDownItems[0].PerformClick();
                    SampleTextEditor editor = NewestEditor();
                    Ui.Find<RichTextBox>(editor, "_rtb").Text = "TechNode notes";
                    // Typed changes mark the document as modified, shown by a leading "*" in its
                    // title.
                    Assert.StartsWith("*", editor.Text);

                    answerer.FileName = path;
                    ClickMenu(ShellMenuExtentionSites.SaveAs);
                    Assert.Equal("TechNode notes", File.ReadAllText(path));

                    ClickMenu(ShellMenuExtentionSites.Close);
                    // After Close, the document just saved is not modified and Save is disabled.
                    // The test then closes the form itself.
                    Assert.False(((IDocument)editor).IsModified());
                    Assert.False(Shell.GetUICommand(ShellMenuExtentionSites.Save).CanExecute);
                    editor.Close();

                    // Closing a new document with unsaved changes asks, and Yes saves it as.
                    Shell.GetUICommand(ShellMenuExtentionSites.New).StripItem.DropDownItems[0].PerformClick();
                    SampleTextEditor unsaved = NewestEditor();
                    Ui.Find<RichTextBox>(unsaved, "_rtb").Text = "TechPoint notes";
                    string unsavedPath = Path.Combine(Path.GetDirectoryName(path), "unsaved.txt");
                    // The file name is set before Close because accepting the unsaved-changes
                    // prompt saves the new document under this name.
                    answerer.FileName = unsavedPath;
                    ClickMenu(ShellMenuExtentionSites.Close);
                    Assert.Contains("There are unsaved changes in document [New]", answerer.AllMessages);
                    Assert.Equal("TechPoint notes", File.ReadAllText(unsavedPath));
                    unsaved.Close();

                    // A file of no registered type is reported.
                    string configPath = Path.Combine(Path.GetDirectoryName(path), "unit.cfg");
                    File.WriteAllText(configPath, "ip=10.77.0.3");
                    answerer.FileName = configPath;
                    ClickMenu(ShellMenuExtentionSites.Open);
                    Assert.Contains("No document type is registered for [" + configPath + "].", Ui.Find<TextBox>(Shell, "_tbLog").Text);

                    // The factory is found whatever the extension's case.
                    string upperCasePath = Path.Combine(Path.GetDirectoryName(path), "NOTES.TXT");
                    // The saved notes file is reused under an upper-case name, so its content is
                    // already known.
                    File.Move(path, upperCasePath);
                    SampleTextEditor opened = OpenDocument(answerer, upperCasePath);
                    Assert.Equal("TechNode notes", Ui.Find<RichTextBox>(opened, "_rtb").Text);
                    Assert.False(((IDocument)opened).IsModified());
                    opened.Close();
                }
            });
        }

        [Fact]
        public void ClosingTheShellSavesTheDocumentAskedAbout()
        {
            string pathA = TempFile("a.txt"), pathB = TempFile("b.txt");
            File.WriteAllText(pathA, "text of A");
            File.WriteAllText(pathB, "text of B");
            // The concrete service is needed so OnShellClosing can be called directly with
            // hand-made event args instead of closing the real shell form.
            var manager = (DocumentManagerService)_lab.Resolve<IDocumentManager>();
            Ui.Run(() =>
            {
                using (var answerer = new ModalAnswerer())
                {
                    SampleTextEditor b = OpenDocument(answerer, pathB);
                    SampleTextEditor a = OpenDocument(answerer, pathA);
                    // Only B is modified, so only B should be asked about and saved, even though A
                    // was opened after it.
                    Ui.Find<RichTextBox>(b, "_rtb").Text = "changed B";

                    var closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                    manager.OnShellClosing(Shell, closing);

                    // Cancel staying false means the shell may close. B is saved with its new
                    // text, and A's file is left as it was written.
                    Assert.False(closing.Cancel);
                    Assert.Contains("There are unsaved changes in document [" + pathB + "]", answerer.AllMessages);
                    Assert.Equal("changed B", File.ReadAllText(pathB));
                    Assert.Equal("text of A", File.ReadAllText(pathA));
                    a.Close();
                    b.Close();
                }
            });
        }

        [Fact]
        public void FailedSaveKeepsTheShellOpen()
        {
            string path = TempFile("c.txt");
            File.WriteAllText(path, "text of C");
            var manager = (DocumentManagerService)_lab.Resolve<IDocumentManager>();
            Ui.Run(() =>
            {
                using (var answerer = new ModalAnswerer())
                {
                    SampleTextEditor c = OpenDocument(answerer, path);
                    Ui.Find<RichTextBox>(c, "_rtb").Text = "changed C";
                    // Deleting the directory makes saving C fail when the shell closes.
                    Directory.Delete(Path.GetDirectoryName(path), true);

                    var closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                    manager.OnShellClosing(Shell, closing);

                    // The failed save cancels the close. The log names the file but never reports
                    // it as saved.
                    Assert.True(closing.Cancel);
                    string log = Ui.Find<TextBox>(Shell, "_tbLog").Text;
                    Assert.Contains("while saving file [" + path + "]", log);
                    Assert.DoesNotContain(path + " saved.", log);

                    // Answering No lets the Close command discard C instead of trying the save
                    // again, so the editor can be closed and the shared shell left clean.
                    answerer.Answer = DialogResult.No;
                    ClickMenu(ShellMenuExtentionSites.Close);
                    c.Close();
                }
            });
        }
    }
}
