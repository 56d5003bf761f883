/*
 * Drives the Reboot, Change IP and Set password dialogs against the lab fixture's units by filling
 * their controls by name and clicking their buttons. Each test then checks the DialogResult and
 * the messages the ModalAnswerer records. A result of None means the dialog stayed open after an
 * error, and Yes means the action went through. Tests that change a unit's address change it back
 * at the end, because the collection shares one fixture and later tests find units by their fixed
 * addresses.
 */
using System.Windows.Forms;
using BelsaNex.Services;
using BelsaNex.Tests.Support;
using BelsaNex.ViewModels;
using BelsaNex.WinForms;
using BelsaNex.WinForms.Dialogs;
using Xunit;

namespace BelsaNex.Tests.Shell
{
    /// <summary>
    /// The Reboot, Change IP and Set password dialogs driven through their controls, against the
    /// lab's units.
    /// </summary>
    [Collection("Lab")]
    public class DeviceDialogTests
    {
        /// <summary>
        /// The fixture is shared across the whole Lab collection, so xUnit runs these tests one at
        /// a time against the same units.
        /// </summary>
        readonly LabFixture _lab;

        public DeviceDialogTests(LabFixture lab)
        {
            _lab = lab;
        }

        /// <summary>
        /// Opens the dialog on the device, enters the password and clicks Reboot. The result is
        /// read before disposal, while the dialog still holds it.
        /// </summary>
        static DialogResult Reboot(TechDevice device, string password, ModalAnswerer answerer)
        {
            using (var dialog = new RebootDevice(device))
            {
                Ui.Find<TextBox>(dialog, "_tbPassword").Text = password;
                Ui.Click(dialog, "_btnReboot");
                return dialog.DialogResult;
            }
        }

        static DialogResult ChangeIp(TechDevice device, string ip, string password, ModalAnswerer answerer)
        {
            using (var dialog = new ConfigIP(device))
            {
                Ui.Find<RadioButton>(dialog, "_rbStatic").Checked = true;
                Ui.Find<TextBox>(dialog, "_tbIPAddress").Text = ip;
                Ui.Find<TextBox>(dialog, "_tbSubnetMask").Text = "255.255.255.0";
                Ui.Find<TextBox>(dialog, "_tbGateway").Text = "10.77.0.254";
                Ui.Find<TextBox>(dialog, "_tbPassword").Text = password;
                Ui.Click(dialog, "_btnApply");
                return dialog.DialogResult;
            }
        }

        [Fact]
        public void RebootTechNodeNeedsItsPassword()
        {
            Ui.Run(() =>
            {
                using (var answerer = new ModalAnswerer())
                {
                    TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE1_IP);

                    // The dialog itself refuses an empty password. A wrong password reaches the
                    // unit and comes back with the unit's reason, so the messages arrive in the
                    // order asserted below.
                    Assert.Equal(DialogResult.None, Reboot(device, "", answerer));
                    Assert.Equal(DialogResult.None, Reboot(device, "wrong", answerer));
                    // The node answers a query before the reboot and not right after it, which
                    // shows the reboot really started.
                    Assert.True(device.QueryNode());
                    Assert.Equal(DialogResult.Yes, Reboot(device, "tn1-admin", answerer));
                    Assert.False(device.QueryNode());

                    Assert.Equal("Please enter the device password.", answerer.Messages[0]);
                    Assert.Contains("Reason: RebotDevice: wrong password", answerer.Messages[1]);
                    Assert.Equal("The device is rebooting.", answerer.Messages[2]);
                }
            });
        }

        [Fact]
        public void RebootTechPointNeedsItsPassword()
        {
            Ui.Run(() =>
            {
                using (var answerer = new ModalAnswerer())
                {
                    TechPointDevice device = _lab.FindTechPoint();

                    Assert.Equal(DialogResult.None, Reboot(device, "wrong", answerer));
                    Assert.Equal(DialogResult.Yes, Reboot(device, "tp-admin", answerer));

                    Assert.Contains("Reason: Error: Wrong password", answerer.Messages[0]);
                    Assert.Equal("The device is rebooting.", answerer.Messages[1]);
                }
            });
        }

        [Fact]
        public void ChangeIpOfTechNode()
        {
            Ui.Run(() =>
            {
                using (var answerer = new ModalAnswerer())
                {
                    TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE2_IP);
                    // The last part of the address is above 255, so input checking fails before
                    // any password is tried, and this produces the first message.
                    Assert.Equal(DialogResult.None, ChangeIp(device, "10.77.0.999", "tn2-admin", answerer));
                    Assert.Equal(DialogResult.None, ChangeIp(device, "10.77.0.40", "wrong", answerer));
                    // The wrong password left the unit at its old address.
                    Assert.NotNull(_lab.FindTechNode(LabFixture.TECHNODE2_IP));

                    Assert.Equal(DialogResult.Yes, ChangeIp(device, "10.77.0.40", "tn2-admin", answerer));
                    TechNodeDevice changed = _lab.FindTechNode("10.77.0.40");
                    Assert.NotNull(changed);
                    // Changing the address back restores the one other tests use to find the unit.
                    Assert.Equal(DialogResult.Yes, ChangeIp(changed, LabFixture.TECHNODE2_IP, "tn2-admin", answerer));

                    Assert.Equal("Please enter a valid IP address.", answerer.Messages[0]);
                    Assert.Contains("Reason: ChangeIpConfig: wrong password", answerer.Messages[1]);
                    Assert.Equal("The IP settings were changed.", answerer.Messages[2]);
                }
            });
        }

        [Fact]
        public void ChangeIpOfTechPoint()
        {
            Ui.Run(() =>
            {
                using (var answerer = new ModalAnswerer())
                {
                    TechPointDevice device = _lab.FindTechPoint();
                    Assert.Equal(DialogResult.None, ChangeIp(device, "10.77.0.50", "wrong", answerer));
                    Assert.Equal(LabFixture.TECHPOINT_IP, _lab.FindTechPoint().IpAddress);

                    // The unit is looked up again rather than reusing device, and looked up once
                    // more after the change to read its new address.
                    Assert.Equal(DialogResult.Yes, ChangeIp(_lab.FindTechPoint(), "10.77.0.50", "tp-admin", answerer));
                    TechPointDevice changed = _lab.FindTechPoint();
                    Assert.Equal("10.77.0.50", changed.IpAddress);
                    Assert.Equal(DialogResult.Yes, ChangeIp(changed, LabFixture.TECHPOINT_IP, "tp-admin", answerer));

                    Assert.Contains("Reason: Error: Wrong password", answerer.Messages[0]);
                    Assert.Equal("The IP settings were changed.", answerer.Messages[1]);
                }
            });
        }

        [Fact]
        public void SetPasswordChangesTheLoginTheFtpClientUses()
        {
            Ui.Run(() =>
            {
                TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE2_IP);
                using (var dialog = new SetPassword(device))
                {
                    Assert.Equal(TechDevice.DEFAULT_FTP_USERNAME, Ui.Find<TextBox>(dialog, "_tbUsername").Text);
                    Ui.Find<TextBox>(dialog, "_tbUsername").Text = "admin";
                    Ui.Find<TextBox>(dialog, "_tbPassword").Text = "tn2-ftp";
                    Ui.Click(dialog, "_btnOK");
                }

                // A fresh FTP client set up for the same device is expected to show the login the
                // dialog just set.
                using (var ftpClient = new FTPClient(_lab.Shell, _lab.Resolve<IAddpService>()))
                {
                    ftpClient.InitFormForDevice(device);

                    Assert.Equal("admin", Ui.Find<TextBox>(ftpClient, "_tbUsername").Text);
                    Assert.Equal("tn2-ftp", Ui.Find<TextBox>(ftpClient, "_tbPassword").Text);
                }
            });
        }
    }
}
