using BelsaNex.TechPoint;
using BelsaNex.Tests.Support;
using BelsaNex.ViewModels;
using Xunit;

namespace BelsaNex.Tests.TechPoint
{
    /// <summary>
    /// TechPoint discovery and commands against the lab's TechPoint unit (stubs/techpoint-unit).
    /// </summary>
    [Collection("Lab")]
    public class TechPointDeviceTests
    {
        readonly LabFixture _lab;

        public TechPointDeviceTests(LabFixture lab)
        {
            _lab = lab;
        }

        [Fact]
        public void SearchFindsTheUnitWithItsSettings()
        {
            TechPointDevice device = _lab.FindTechPoint();

            Assert.NotNull(device);
            Assert.Equal("TP-Lab-1", device.Name);
            Assert.Equal("TechPoint 300", device.ProductName);
            Assert.Equal("3.2.1", device.Version);
            Assert.Equal(LabFixture.TECHPOINT_IP, device.IpAddress);
            Assert.Equal(LabFixture.TECHPOINT_IP, device.RemoteIp.ToString());
            Assert.Equal("00:40:9D:77:00:02", device.MacAddress);
            Assert.Equal("255.255.255.0", device.SubnetMask);
            Assert.Equal("10.77.0.254", device.GatewayAddress);
            Assert.Equal(TechDevice.enDHCPMode.Disabled, device.DhcpMode);
        }

        [Fact]
        public void RestartNeedsTheUnitPassword()
        {
            TechPointDevice device = _lab.FindTechPoint();

            var refused = (TpMsgReply)device.Send(new TpMsg_SimpleMessage(TpMsg_SimpleMessageEnum.Restart) { Password = "wrong" });
            Assert.Equal(TaLanlatoMsgReplyStatusCodes.Error, refused.Reply);
            Assert.Contains("password", refused.Details);

            var restart = new TpMsg_SimpleMessage(TpMsg_SimpleMessageEnum.Restart) { Password = "tp-admin" };
            var accepted = (TpMsgReply)device.Send(restart);
            Assert.Equal(TaLanlatoMsgReplyStatusCodes.OK, accepted.Reply);
            Assert.Equal(restart.MessageID, accepted.ReplyToMessageID);
        }

        [Fact]
        public void ChangeIpConfigChangesWhatTheNextSearchReports()
        {
            TechPointDevice device = _lab.FindTechPoint();
            var change = new TpMsg_ChangeIpConfig
            {
                MAC = device.MacAddress,
                Password = "tp-admin",
                IPv4 = new IPV4 { Address = "10.77.0.20", Netmask = "255.255.0.0", Gateway = "10.77.0.1", Mac = device.MacAddress },
            };
            try
            {
                Assert.Equal(TaLanlatoMsgReplyStatusCodes.OK, ((TpMsgReply)device.Send(change)).Reply);

                TechPointDevice changed = _lab.FindTechPoint();
                Assert.Equal("10.77.0.20", changed.IpAddress);
                Assert.Equal("255.255.0.0", changed.SubnetMask);
                Assert.Equal("10.77.0.1", changed.GatewayAddress);
            }
            finally
            {
                TechPointDevice changed = _lab.FindTechPoint();
                changed.Send(new TpMsg_ChangeIpConfig
                {
                    MAC = device.MacAddress,
                    Password = "tp-admin",
                    IPv4 = new IPV4 { Address = LabFixture.TECHPOINT_IP, Netmask = "255.255.255.0", Gateway = "10.77.0.254", Mac = device.MacAddress },
                });
            }
        }
    }
}
