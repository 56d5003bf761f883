/*
 * Tests the FTP client form against the lab units' FTP, FTPS and SFTP servers. Small helpers open
 * the form for a device and find the single ListView inside a named file list. They also select an
 * item and fire that list's Upload or Download menu item. ConnectListAndTransfer chains these into
 * one round trip and checks the upload on disk in the unit's own folder, not through the client.
 * Other tests cover a typed local folder, a refused password, the firmware-upload offer for an
 * image put into flash, and keeping a saved plain protocol.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelsaNex.Services;
using BelsaNex.Tests.Support;
using BelsaNex.ViewModels;
using BelsaNex.WinForms;
using EnterpriseDT.Net.Ftp;
using EnterpriseDT.Net.Ftp.Forms;
using Xunit;

namespace BelsaNex.Tests.Ftp
{
    /// <summary>
    /// The FTP client form on the lab units' FTP, FTPS and SFTP servers (stubs/lab).
    /// </summary>
    [Collection("Lab")]
    public class FtpClientTests
    {
        readonly LabFixture _lab;

        public FtpClientTests(LabFixture lab)
        {
            _lab = lab;
        }

        FTPClient OpenClient(TechDevice device)
        {
            // InitFormForDevice runs before Show, so the form starts with that device's connection
            // details.
            var client = new FTPClient(_lab.Shell, _lab.Resolve<IAddpService>());
            client.InitFormForDevice(device);
            client.Show();
            return client;
        }

        static ListView ListOf(FTPClient client, string listName)
        {
            // Single throws when the named control holds no ListView or more than one, which fails
            // the test at once.
            return Ui.AllControls(Ui.Find<Control>(client, listName)).OfType<ListView>().Single();
        }

        static bool Lists(FTPClient client, string listName, string fileName)
        {
            // Item text must match the file name exactly, including case.
            return ListOf(client, listName).Items.Cast<ListViewItem>().Any(i => i.Text == fileName);
        }

        static void Transfer(FTPClient client, string listName, string fileName, bool upload)
        {
            ListView list = ListOf(client, listName);
            // Single also throws when the file is missing or listed twice. The menu item then acts
            // on this selection.
            list.Items.Cast<ListViewItem>().Single(i => i.Text == fileName).Selected = true;
            var fileList = Ui.Find<FTPFileList>(client, listName);
            (upload ? fileList.MenuItemUpload : fileList.MenuItemDownload).PerformClick();
        }

        /// <summary>
        /// Connects with the form's Connect button, checks the unit's files are listed, uploads a
        /// file into the unit's folder and downloads one back.
        /// </summary>
        void ConnectListAndTransfer(TechDevice device, string unitFolder, string remoteFile)
        {
            // A fresh temporary folder for each call keeps one run's local files out of another's
            // listing.
            string localDir = Path.Combine(Path.GetTempPath(), "belsanex-ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(localDir);
            // A unique name keeps the existence check in the unit's folder from being met by a
            // file from an earlier run.
            string uploadName = "upload-" + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(Path.Combine(localDir, uploadName), "sent by the FTP client");

            using (var answerer = new ModalAnswerer())
            using (FTPClient client = OpenClient(device))
            {
                // The local directory is set before Connect so the local list shows the file to
                // upload.
                Ui.Find<FTPLocalFileList>(client, "_ftpLocalFileList").Connection.LocalDirectory = localDir;
                Ui.Click(client, "_btnConnect");

                // answerer.AllMessages is the failure message, so any prompt raised while
                // connecting shows up in a timeout.
                Assert.True(Ui.WaitUntil(() => Lists(client, "_ftpRemoteFileList", remoteFile), 15000), answerer.AllMessages);
                Assert.True(Ui.WaitUntil(() => Lists(client, "_ftpLocalFileList", uploadName), 5000));

                Transfer(client, "_ftpLocalFileList", uploadName, true);
                // The upload is checked by reading the unit's folder directly. Both its existence
                // and its exact text must match.
                Assert.True(Ui.WaitUntil(() => File.Exists(Path.Combine(LabFixture.UnitFolder(unitFolder), uploadName)), 15000), answerer.AllMessages);
                Assert.Equal("sent by the FTP client", File.ReadAllText(Path.Combine(LabFixture.UnitFolder(unitFolder), uploadName)));

                Transfer(client, "_ftpRemoteFileList", remoteFile, false);
                // The downloaded file must appear in the local folder under the same name.
                Assert.True(Ui.WaitUntil(() => File.Exists(Path.Combine(localDir, remoteFile)), 15000), answerer.AllMessages);

                Ui.Click(client, "_btnDisconnect");
            }
        }

        [Fact]
        public void TechNodeOverFtp()
        {
            Ui.Run(() =>
            {
                TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE1_IP);
                // This test expects TECHNODE1 not to run HTTPS, while the FTPS test below expects
                // TECHNODE2 to.
                Assert.False(device.IsRunningHttps);
                ConnectListAndTransfer(device, "technode1/flash", "readme.txt");
            });
        }

        [Fact]
        public void TechNodeOverImplicitFtps()
        {
            Ui.Run(() =>
            {
                TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE2_IP);
                Assert.True(device.IsRunningHttps);
                device.FtpPassword = "tn2-ftp";
                ConnectListAndTransfer(device, "technode2/flash", "readme.txt");
            });
        }

        [Fact]
        public void TechPointOverSftp()
        {
            // The TechPoint device is looked up before Ui.Run, unlike the TechNode tests, which
            // look theirs up inside it.
            TechPointDevice device = _lab.FindTechPoint();
            Ui.Run(() => ConnectListAndTransfer(device, "techpoint/files", "readme.txt"));
        }

        [Fact]
        public void TypedLocalFolderIsListed()
        {
            string localDir = Path.Combine(Path.GetTempPath(), "belsanex-typed-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(localDir);
            // The empty typed.txt exists only so that the folder's listing has a known name to
            // look for.
            File.WriteAllText(Path.Combine(localDir, "typed.txt"), "");
            Ui.Run(() =>
            {
                using (FTPClient client = OpenClient(_lab.FindTechNode(LabFixture.TECHNODE1_IP)))
                {
                    var localList = Ui.Find<FTPLocalFileList>(client, "_ftpLocalFileList");
                    // As on a first start: the client's default folder, which does not exist here.
                    localList.Connection.LocalDirectory = "C:";

                    localList.DirectoryTextBox.Text = localDir;
                    // OnKeyDown is protected on Control, so reflection calls it with Enter to act
                    // as a key press in the folder box.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(localList.DirectoryTextBox, new object[] { new KeyEventArgs(Keys.Enter) });

                    // There is no WaitUntil here, so the folder must already be listed when the
                    // key handler returns.
                    Assert.True(Lists(client, "_ftpLocalFileList", "typed.txt"));
                }
            });
        }

        [Fact]
        public void WrongPasswordIsRefusedAndTheConnectionStaysClosed()
        {
            Ui.Run(() =>
            {
                TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE1_IP);
                device.FtpPassword = "wrong";
                using (var answerer = new ModalAnswerer())
                using (FTPClient client = OpenClient(device))
                {
                    Ui.Click(client, "_btnConnect");

                    // This is checked straight after Click, so the refusal must be reported before
                    // Click returns.
                    Assert.Contains("Could not connect to " + LabFixture.TECHNODE1_IP, answerer.AllMessages);
                    // The connection stays closed and Connect is enabled again for another try.
                    Assert.False(Ui.Find<FTPRemoteFileList>(client, "_ftpRemoteFileList").Connection.IsConnected);
                    Assert.True(Ui.Find<Button>(client, "_btnConnect").Enabled);
                }
            });
        }

        [Fact]
        public void UploadingAnImageIntoFlashOffersTheFirmwareUpload()
        {
            string localDir = Path.Combine(Path.GetTempPath(), "belsanex-image-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(localDir);
            File.Copy(LabFixture.RepoFile("stubs/lab/firmware/board/image.bin"), Path.Combine(localDir, "image.bin"));
            Ui.Run(() =>
            {
                string offeredImage = null, offeredAddress = null, offeredUser = null;
                using (var answerer = new ModalAnswerer())
                using (var client = new FTPClient(_lab.Shell, _lab.Resolve<IAddpService>()))
                {
                    // The callback reads the offered upload form's path, address and user boxes,
                    // then closes the form, so no firmware upload actually runs.
                    answerer.OnDialog = form =>
                    {
                        offeredImage = Ui.Find<TextBox>(form, "_tbImagePath").Text;
                        offeredAddress = Ui.Find<TextBox>(form, "_tbIPAddress").Text;
                        offeredUser = Ui.Find<TextBox>(form, "_tbUsername").Text;
                        form.Close();
                    };
                    client.Show();
                    SecureFTPConnection connection = Ui.Find<FTPLocalFileList>(client, "_ftpLocalFileList").Connection;
                    // The connection is set by hand with the default credentials, instead of
                    // through InitFormForDevice.
                    connection.Protocol = FileTransferProtocol.FTP;
                    connection.ServerAddress = LabFixture.TECHNODE1_IP;
                    connection.UserName = TechDevice.DEFAULT_FTP_USERNAME;
                    connection.Password = TechDevice.DEFAULT_FTP_PASSWORD;
                    connection.LocalDirectory = localDir;
                    Ui.Click(client, "_btnConnect");
                    Assert.True(Ui.WaitUntil(() => Lists(client, "_ftpLocalFileList", "image.bin"), 15000));

                    Transfer(client, "_ftpLocalFileList", "image.bin", true);

                    // offeredImage is set only inside the callback, so this wait proves the
                    // firmware form was shown.
                    Assert.True(Ui.WaitUntil(() => offeredImage != null, 15000));
                    Assert.StartsWith("Show special form for TN image update?", answerer.Messages[0]);
                    Assert.Equal(Path.Combine(localDir, "image.bin"), offeredImage);
                    Assert.Equal(LabFixture.TECHNODE1_IP, offeredAddress);
                    Assert.Equal(TechDevice.DEFAULT_FTP_USERNAME, offeredUser);
                    // The plain upload into flash does not happen; the image goes only to the
                    // firmware form.
                    Assert.False(File.Exists(Path.Combine(LabFixture.UnitFolder("technode1/flash"), "image.bin")));
                }
            });
        }

        [Fact]
        public void SavedPlainProtocolStaysPlain()
        {
            // The saved protocol is read before the test changes it and is put back in finally, so
            // later tests see the original value even if an assertion fails.
            FileTransferProtocol savedProtocol = BelsaNex.Properties.Settings.Default.FTPClient_FTPProtocol;
            Ui.Run(() =>
            {
                BelsaNex.Properties.Settings.Default.FTPClient_FTPProtocol = FileTransferProtocol.FTP;
                try
                {
                    // The form is built but never shown. The checkbox and the protocol must
                    // already follow the saved setting after construction.
                    using (var client = new FTPClient(_lab.Shell, _lab.Resolve<IAddpService>()))
                    {
                        Assert.False(Ui.Find<CheckBox>(client, "_cbSecureConnection").Checked);
                        Assert.Equal(FileTransferProtocol.FTP, Ui.Find<FTPLocalFileList>(client, "_ftpLocalFileList").Connection.Protocol);
                    }
                }
                finally
                {
                    BelsaNex.Properties.Settings.Default.FTPClient_FTPProtocol = savedProtocol;
                }
            });
        }
    }
}
