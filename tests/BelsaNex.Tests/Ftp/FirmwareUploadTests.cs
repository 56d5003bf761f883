/*
 * Tests the reading of firmware image headers and the FirmwareUpload dialog against the lab
 * TechNode units. Each UI test runs its body through Ui.Run, looks up a lab unit by address and
 * opens the dialog for that device's ID. It then drives the dialog by clicking controls found by
 * name. Prompt texts are read back from the surrounding ModalAnswerer's Messages, in the order
 * they appeared. A successful upload is checked against the file that lands in the unit's flash
 * folder, so these tests depend on the lab units being up. xUnit's "Lab" collection keeps them
 * from running in parallel with the other test class in that collection.
 */
using System.IO;
using EnterpriseDT.Net.Ftp;
using EnterpriseDT.Net.Ftp.Forms;
using System.Windows.Forms;
using BelsaNex.Services;
using BelsaNex.Tests.Support;
using BelsaNex.ViewModels;
using BelsaNex.WinForms.Dialogs;
using Xunit;

namespace BelsaNex.Tests.Ftp
{
    /// <summary>
    /// Firmware images and their upload to a lab TechNode, with the wait for its reboot.
    /// </summary>
    [Collection("Lab")]
    public class FirmwareUploadTests
    {
        readonly LabFixture _lab;

        public FirmwareUploadTests(LabFixture lab)
        {
            _lab = lab;
        }

        [Theory]
        [InlineData("invalid", false, null, "The image is not a valid TechNode image")]
        public void ImageInfoReadsTheHeader(string sample, bool valid, ushort? boardType, string display)
        {
            // The sample name picks the folder, so "invalid" reads
            // stubs/lab/firmware/invalid/image.bin.
            TechNodeImageInfo info = TechNodeImageInfo.GetImageInfo(LabFixture.RepoFile("stubs/lab/firmware/" + sample + "/image.bin"));

            // The "invalid" sample must give IsValid false, no board type, and the not-valid text
            // as its display string.
            Assert.Equal(valid, info.IsValid);
            Assert.Equal(boardType, info.BoardType);
            Assert.Equal(display, info.BoardTypeDisplayStr);
        }

        [Fact]
        public void UploadWaitsForTheUnitToReboot()
        {
            string image = LabFixture.RepoFile("stubs/lab/firmware/board/image.bin");
            Ui.Run(() =>
            {
                TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE2_IP);
                // The FTP password is set on the device before the dialog is built, so the dialog
                // can reach the unit's FTP server with it.
                device.FtpPassword = "tn2-ftp";
                using (var answerer = new ModalAnswerer { FileName = image })
                using (var dialog = new FirmwareUpload(_lab.Resolve<IAddpService>(), device.ID))
                {
                    Assert.Equal(LabFixture.TECHNODE2_IP, Ui.Find<TextBox>(dialog, "_tbIPAddress").Text);
                    // The answerer was given the image as its FileName. After Browse, the path box
                    // must show that path, and the first prompt must name board type 2001 from the
                    // image's header.
                    Ui.Click(dialog, "_btnBrowse");
                    Assert.Equal(image, Ui.Find<TextBox>(dialog, "_tbImagePath").Text);
                    Assert.Equal("The image is for board type 2001.\n\rUse this image?", answerer.Messages[0]);

                    Ui.Click(dialog, "_btnUpload");

                    // The status box text is the failure message, so a timeout shows how far the
                    // upload and reboot wait got. The limit here is 60000, against 10000 for a
                    // ping.
                    Assert.True(Ui.WaitUntil(() => answerer.Messages.Contains("Successfully updated."), 60000),
                        Ui.Find<TextBox>(dialog, "_tbStatus").Text);
                    // The uploaded image must arrive byte for byte in the technode2 flash folder.
                    Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(Path.Combine(LabFixture.UnitFolder("technode2/flash"), "image.bin")));
                    // This status line shows that the wait for the unit to come back after its
                    // reboot has finished.
                    Assert.Contains("Device is online.", Ui.Find<TextBox>(dialog, "_tbStatus").Text);
                }
            });
        }

        [Fact]
        public void PingAnswersForALabUnit()
        {
            Ui.Run(() =>
            {
                TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE1_IP);
                using (var answerer = new ModalAnswerer())
                using (var dialog = new FirmwareUpload(_lab.Resolve<IAddpService>(), device.ID))
                {
                    Ui.Click(dialog, "_btnPing");

                    // Ping reports through a prompt, so the test waits for the first message
                    // before reading it.
                    Assert.True(Ui.WaitUntil(() => answerer.Messages.Count > 0, 10000), Ui.Find<TextBox>(dialog, "_tbStatus").Text);
                    Assert.Equal("Ping 10.77.0.3 succeeded.", answerer.Messages[0]);
                    // The same text is also appended to the status box, ending with CRLF.
                    Assert.EndsWith("Ping 10.77.0.3 succeeded.\r\n", Ui.Find<TextBox>(dialog, "_tbStatus").Text);
                }
            });
        }

        [Fact]
        public void WrongPasswordEndsBackAtTheStart()
        {
            string image = LabFixture.RepoFile("stubs/lab/firmware/no-board/image.bin");
            Ui.Run(() =>
            {
                TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE1_IP);
                device.FtpPassword = "wrong";
                using (var answerer = new ModalAnswerer())
                using (var dialog = new FirmwareUpload(_lab.Resolve<IAddpService>(), device.ID))
                {
                    // The path is typed straight into the box rather than chosen with Browse, so
                    // the answerer gets no FileName.
                    Ui.Find<TextBox>(dialog, "_tbImagePath").Text = image;
                    Ui.Click(dialog, "_btnUpload");

                    // No board type in the header still only asks. The upload goes on to connect,
                    // and the wrong password makes the second message a connection failure.
                    Assert.Equal("The image does not say which board type it is for.\n\rUse this image?", answerer.Messages[0]);
                    Assert.StartsWith("Connection failed. Error:", answerer.Messages[1]);
                    Assert.Contains("Connection failed.", Ui.Find<TextBox>(dialog, "_tbStatus").Text);
                    // After the failure the Upload button is enabled again and nothing reaches the
                    // flash folder.
                    Assert.True(Ui.Find<Button>(dialog, "_btnUpload").Enabled);
                    Assert.False(File.Exists(Path.Combine(LabFixture.UnitFolder("technode1/flash"), "image.bin")));
                }
            });
        }

        [Fact]
        public void ValidatingWithoutSecureConnectionKeepsPlainFtp()
        {
            Ui.Run(() =>
            {
                TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE1_IP);
                using (var dialog = new FirmwareUpload(_lab.Resolve<IAddpService>(), device.ID))
                {
                    // The dialog is shown without a ModalAnswerer, so this path is expected to
                    // raise no prompt.
                    dialog.Show();
                    Assert.False(Ui.Find<CheckBox>(dialog, "_cbSecureConnection").Checked);

                    // Ticking certificate validation while the secure-connection box is clear must
                    // leave the status bar's connection on plain FTP.
                    Ui.Click(Ui.Find<CheckBox>(dialog, "_cbValidateServerCert"));

                    Assert.Equal(FileTransferProtocol.FTP, Ui.Find<FTPStatusBar>(dialog, "_ftpStatusBar").Connection.Protocol);
                }
            });
        }

        [Fact]
        public void DeviceThatIsGoneIsReportedWithoutTheDialog()
        {
            Ui.Run(() =>
            {
                using (var answerer = new ModalAnswerer())
                {
                    // The MAC's last byte is 99. The whole of Messages must equal the one
                    // not-found text, so the call must raise no other prompt.
                    FirmwareUpload.CreateDialog(_lab.Resolve<IAddpService>(), "00:40:9D:77:00:99", "image.bin", new MemoryStream());

                    Assert.Equal(new[] { "Can't access device API. Device not found.\n\rDevice MAC:[00:40:9D:77:00:99]" }, answerer.Messages);
                }
            });
        }
    }
}
