using System.Net;
using System.Threading;
using BelsaNex.Services;
using BelsaNex.Tests.Support;
using BelsaNex.ViewModels;
using Xunit;

namespace BelsaNex.Tests.TechNode
{
    /// <summary>
    /// TechNode discovery and commands through the ADDP COM interop (stubs/addp).
    /// </summary>
    [Collection("Lab")]
    public class AddpServiceTests
    {
        readonly LabFixture _lab;

        public AddpServiceTests(LabFixture lab)
        {
            _lab = lab;
        }

        static uint Pack(string address)
        {
            byte[] bytes = IPAddress.Parse(address).GetAddressBytes();
            return (uint)(bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24));
        }

        [Fact]
        public void SearchReadsEveryFieldOfTheUnits()
        {
            IAddpService service = _lab.Resolve<IAddpService>();

            Assert.Equal(2, service.SearchDevices());
            TechNodeDevice device = service.GetTechNodeDeviceById("00:40:9D:77:00:04");

            Assert.Same(device, service.GetDeviceAt(1));
            Assert.Equal(LabFixture.TECHNODE2_IP, device.IpAddress);
            Assert.Equal("TN-Lab-2", device.Name);
            Assert.Equal("TechNode 2000", device.ProductName);
            Assert.Equal("TechNode-2", device.NodeName);
            Assert.Equal("2.6.0.1", device.NodeVersion);
            Assert.Equal("10.77.0.254", device.DnsAddress);
            Assert.Equal("255.255.255.0", device.SubnetMask);
            Assert.Equal("10.77.0.254", device.GatewayAddress);
            Assert.Equal("10.77.0.1", device.InterfaceAddress);
            Assert.Equal("1", device.Advisory);
            Assert.Equal(TechDevice.enDHCPMode.Disabled, device.DhcpMode);
            Assert.Equal(0x02060001u.ToString(), device.Version);
            Assert.Equal(0x0409.ToString(), device.VendorId);
            Assert.True(device.IsRunningHttps);
            Assert.Null(service.GetDeviceAt(2));
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheReason()
        {
            TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE1_IP);

            Assert.False(device.RebootDevice("wrong"));
            device.getLastCOMError();
            Assert.Contains("wrong password", device.LastError);

            Assert.False(device.ChangeIpAddress(Pack("10.77.0.30"), Pack("10.77.0.254"), Pack("255.255.255.0"), "wrong"));
            device.getLastCOMError();
            Assert.Contains("wrong password", device.LastError);
            Assert.NotNull(_lab.FindTechNode(LabFixture.TECHNODE1_IP));
        }

        [Fact]
        public void RightPasswordChangesTheAddressForTheNextSearch()
        {
            TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE1_IP);
            try
            {
                Assert.True(device.ChangeIpAddress(Pack("10.77.0.30"), Pack("10.77.0.1"), Pack("255.255.0.0"), "tn1-admin"));

                TechNodeDevice changed = _lab.FindTechNode("10.77.0.30");
                Assert.Equal("255.255.0.0", changed.SubnetMask);
                Assert.Equal("10.77.0.1", changed.GatewayAddress);

                Assert.True(changed.ChangeIpAddress_AutoChange("tn1-admin"));
                Assert.Equal(TechDevice.enDHCPMode.Enabled, _lab.FindTechNode("10.77.0.30").DhcpMode);
            }
            finally
            {
                _lab.Resolve<IAddpService>().GetTechNodeDeviceById(device.ID)
                    .ChangeIpAddress(Pack(LabFixture.TECHNODE1_IP), Pack("10.77.0.254"), Pack("255.255.255.0"), "tn1-admin");
            }
        }

        [Fact]
        public void QueryNodeAnswersZeroWhileTheUnitReboots()
        {
            TechNodeDevice device = _lab.FindTechNode(LabFixture.TECHNODE2_IP);
            Assert.True(device.QueryNode());

            Assert.True(device.RebootDevice("tn2-admin"));

            Assert.False(device.QueryNode());
            Assert.True(SpinWait.SpinUntil(device.QueryNode, 15000));
        }
    }
}
