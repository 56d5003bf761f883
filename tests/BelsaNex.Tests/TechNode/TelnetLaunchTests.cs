/*
 * Drives the Telnet dialog on the UI thread through the shared lab fixture. The first test finds a
 * TechNode by address, opens the dialog for it, clicks OK, and then watches the telnet peer's log
 * for a new connection line. The theory opens the dialog from the Tools menu and enters a bad host
 * or port. It then checks that exactly the expected message box was shown and that the dialog
 * stayed open.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BelsaNex.Services;
using BelsaNex.Tests.Support;
using BelsaNex.ViewModels;
using BelsaNex.WinForms.Dialogs;
using Xunit;

namespace BelsaNex.Tests.TechNode
{
    /// <summary>
    /// The Telnet dialog: it starts puttytel.exe (stubs/puttytel.exe on PATH) on the lab's telnet
    /// peer, and refuses a port or host that puttytel would misread.
    /// </summary>
    [Collection("Lab")]
    public class TelnetLaunchTests
    {
        readonly LabFixture _lab;

        public TelnetLaunchTests(LabFixture lab)
        {
            _lab = lab;
        }

        [Fact]
        public void TelnetConnectsToTheSelectedTechNode()
        {
            string peerLog = Path.Combine(LabFixture.LabDir, "telnet-technode1.log");
            // Only log text written after this length counts, so a connection left over from an
            // earlier run cannot pass the test.
            int logged = File.ReadAllText(peerLog).Length;
            Ui.Run(() =>
            {
                TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE1_IP);
                using (var dialog = new TelnetLaunch(_lab.Resolve<IAddpService>(), device.ID))
                {
                    // The dialog fills the address from the device's ID, so this checks that
                    // lookup before the click.
                    Assert.Equal(LabFixture.TECHNODE1_IP, Ui.Find<TextBox>(dialog, "_tbIPAddress").Text);
                    Ui.Find<ComboBox>(dialog, "_cbPort").Text = "900";
                    Ui.Click(dialog, "_btnOK");
                }
            });
            try
            {
                // The launched process connects after OK returns, so the test polls the new log
                // text for up to 15 seconds.
                Assert.True(SpinWait.SpinUntil(() => File.ReadAllText(peerLog).Substring(logged).Contains("connection from 10.77.0.1"), 15000));
            }
            finally
            {
                // Mono names the processes it started by their path.
                foreach (Process putty in Process.GetProcesses().Where(p => Path.GetFileName(p.ProcessName) == "putty" && !p.HasExited))
                    putty.Kill();
            }
        }

        [Theory]
        [InlineData("10.77.0.3", "telnet", "Please enter port number.")]
        [InlineData("-load evil", "900", "Please enter a valid IP address.")]
        public void ToolsTelnetRefusesWhatPuttytelWouldMisread(string host, string port, string message)
        {
            Ui.Run(() =>
            {
                // Made inside Ui.Run so its timer ticks on the UI thread, where it records and
                // answers the message box the OK click raises.
                using (var answerer = new ModalAnswerer())
                {
                    _lab.Shell.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == "&Tools")
                        .DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "&Telnet").PerformClick();
                    TelnetLaunch dialog = Application.OpenForms.OfType<TelnetLaunch>().Single();
                    Ui.Find<TextBox>(dialog, "_tbIPAddress").Text = host;
                    Ui.Find<ComboBox>(dialog, "_cbPort").Text = port;

                    Ui.Click(dialog, "_btnOK");

                    // Exactly one message with the expected text shows the check fired once and
                    // nothing else was shown.
                    Assert.Equal(new[] { message }, answerer.Messages);
                    // Still visible means the dialog did not close on bad input; closing it here
                    // leaves one TelnetLaunch at most for later tests.
                    Assert.True(dialog.Visible);
                    dialog.Close();
                }
            });
        }
    }
}
