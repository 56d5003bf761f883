using System;
using BelsaNex.Services;
using BelsaNex.Networking;
using NetLib;
using ObroVel;

namespace BelsaNex.ViewModels
{
    /// <summary>
    /// Holds one discovered device's network details and its file-transfer login. Error events also
    /// set LastError, so LastError always holds the text of the most recent error raised through
    /// FireEvent.
    /// </summary>
    public class TechDevice : IEventSource
    {
        #region Event / Logging

        //Logging
        public event dlgEventMessage OnEvent = delegate { };
        void FireEvent(EventSeverityLevel level, string message)
        {
            // The message is prefixed with the runtime type name, so a derived device logs as
            // "[TechNodeDevice]->message".
            OnEvent(level, string.Format("[{0}]->{1}", this.GetType().Name, message), this);

            //keep the local string of the last error
            if (level == EventSeverityLevel.Error)
            {
                // Only the bare message is kept here, without the type prefix added for the event.
                lastError = message;
            }
        }
        #endregion Event / Logging

        /// <summary>
        /// Every new device starts with these login defaults until the caller overwrites them
        /// through FtpPassword or UserName.
        /// </summary>
        public const string DEFAULT_FTP_PASSWORD = "<FTP_PASSWORD>";
        public const string DEFAULT_FTP_USERNAME = "root";

        #region Properties
        /// <summary>
        /// This is a device enumeration which is assigned upon scan
        /// </summary>
        protected int deviceIndex;

        /// <summary>
        /// MAC address
        /// </summary>
        protected string macAddress;

        public string ID { get { return macAddress; } }

        /// <summary>
        /// IP Address
        /// </summary>
        protected string ipAddress;

        /// <summary>
        /// Interface address
        /// </summary>
        protected string interfaceAddress;

        /// <summary>
        /// Vendor ID (optional)
        /// </summary>
        protected string vendorId;

        /// <summary>
        /// DHCP status
        /// </summary>
        protected enDHCPMode dhcpMode;

        /// <summary>
        /// Firmware version
        /// </summary>
        protected string version;

        /// <summary>
        /// Device name
        /// </summary>
        protected string name;

        /// <summary>
        /// Product name
        /// </summary>
        protected string productName;

        /// <summary>
        /// TechNode name
        /// </summary>
        protected string nodeName;

        /// <summary>
        /// TechNode version
        /// </summary>
        protected string nodeVersion;

        /// <summary>
        /// The last error string
        /// </summary>
        protected string lastError;

        /// <summary>
        /// Subnet mask of device
        /// </summary>
        protected string subnetMask;

        /// <summary>
        /// DNS server if connected to the internet
        /// </summary>
        protected string dnsAddress;

        /// <summary>
        /// Gateway address if connected to the internet
        /// </summary>
        protected string gatewayAddress;

        /// <summary>
        /// Text advising current configuration
        /// </summary>
        protected string advisory;

        /// <summary>
        /// FTP pasword
        /// </summary>
        protected string ftpPass = DEFAULT_FTP_PASSWORD;
        public string FtpPassword
        {
            get { return ftpPass; }
            set { ftpPass = value; }
        }
        /// <summary>
        /// A null or empty password counts as unset.
        /// </summary>
        public bool PasswordSet { get { return !string.IsNullOrEmpty(ftpPass); } }

        protected string username = DEFAULT_FTP_USERNAME;
        public string UserName
        {
            get { return username; }
            set { username = value; }
        }

        /// <summary>
        /// The standard FTP control port is used unless the caller sets another one.
        /// </summary>
        protected int ftpPort = 21;
        public int FtpPort { get { return ftpPort; } set { ftpPort = value; } }


        /// <summary>
        /// SSL certificate is being used
        /// </summary>
        protected bool isRunningHttps;
        #endregion Properties

        public int DeviceIndex { get { return deviceIndex; } }
        public string MacAddress { get { return macAddress; } }
        public string IpAddress { get { return ipAddress; } }
        public string InterfaceAddress { get { return interfaceAddress; } }
        public string VendorId { get { return vendorId; } }

        public bool IsRunningHttps
        {
            get { return isRunningHttps; }
            set { isRunningHttps = value; }
        }

        public TechDevice.enDHCPMode DhcpMode { get { return dhcpMode; } }
        public string Version { get { return version; } }
        public string Name { get { return name; } }

        public string ProductName { get { return productName; } }

        public string NodeName { get { return nodeName; } }
        public string NodeVersion { get { return nodeVersion; } }
        public string LastError { get { return lastError; } }

        public string SubnetMask { get { return subnetMask; } }
        public string DnsAddress { get { return dnsAddress; } }
        public string GatewayAddress { get { return gatewayAddress; } }
        public string Advisory { get { return advisory; } }

        /// <summary>
        /// The values match the integers the discovery wrapper returns, so changing them changes
        /// how GetDhcpMode casts its result.
        /// </summary>
        public enum enDHCPMode : int
        {
            Disabled = 0,
            Enabled = 1
        }
    }


    #region Derived Classes for Two Slightly Different devices
    /// <summary>
    /// Represents a TechNode device
    /// </summary>
    public class TechNodeDevice : TechDevice
    {
        //Addp Service local property
        private IAddpService _addpService;

        /// <summary>
        /// The constructor fills every field straight away by querying the discovery service at
        /// this index. The index must still refer to the same device in the wrapper's last scan, or
        /// the fields will describe another device. If any wrapper call throws, the constructor
        /// throws and no object is created.
        /// </summary>
        public TechNodeDevice(IAddpService addpService, int index)
        {
            this._addpService = addpService;
            this.deviceIndex = index;
            GetIpAddress();
            GetMacAddress();
            GetName();
            GetProductName();
            GetNodeName();
            GetAdvisory();
            GetDnsAddress();
            GetSubnetMask();
            GetGatewayAddress();
            GetInterfaceAddress();
            GetDhcpMode();
            GetVersion();
            GetVendorId();
            GetNodeVersion();
            GetIsRunningHttps();
        }

        /// <summary>
        /// The wrapper is read from the service on every call rather than cached, so a wrapper the
        /// service replaces is picked up by later calls.
        /// </summary>
        private AddpCOMWrapperClass GetAddpComWrapper()
        {
            return _addpService.AddpComWrapper;
        }

        internal void GetMacAddress()
        {
            macAddress = GetAddpComWrapper().GetMacAddress(deviceIndex);
        }


        internal void GetIpAddress()
        {
            ipAddress = GetAddpComWrapper().GetIpAddress(deviceIndex);
        }

        //Get Last Error of operation
        internal void getLastCOMError()
        {
            // This reads the wrapper's global last error, not a value for this device's index. It
            // overwrites lastError without raising an event.
            lastError = GetAddpComWrapper().GetLastError();
        }

        //Get name
        internal void GetName()
        {
            name = GetAddpComWrapper().GetName(deviceIndex);
        }

        //Get product name
        internal void GetProductName()
        {
            productName = GetAddpComWrapper().GetProductName(deviceIndex);
        }

        //Get node name
        internal void GetNodeName()
        {
            nodeName = GetAddpComWrapper().GetTechNodeName(deviceIndex);
        }

        //Get node version
        internal void GetNodeVersion()
        {
            nodeVersion = GetAddpComWrapper().GetTechNodeVersion(deviceIndex);
        }

        //Dns
        internal void GetDnsAddress()
        {
            dnsAddress = GetAddpComWrapper().GetDnsAddress(deviceIndex);
        }

        //Subnet
        internal void GetSubnetMask()
        {
            subnetMask = GetAddpComWrapper().GetSubnetMask(deviceIndex);
        }

        //Gateway Address
        internal void GetGatewayAddress()
        {
            gatewayAddress = GetAddpComWrapper().GetGatewayAddress(deviceIndex);
        }

        //Advisory
        internal void GetAdvisory()
        {
            // Advisory, version and vendor ID come back as non-string values and are stored
            // through ToString().
            advisory = GetAddpComWrapper().GetAdvisory(deviceIndex).ToString();
        }

        //Get interface address
        internal void GetInterfaceAddress()
        {
            interfaceAddress = GetAddpComWrapper().GetInterfaceAddress(deviceIndex);
        }

        //Get DHCP mode
        internal void GetDhcpMode()
        {
            // The integer is cast without a range check, so a value other than 0 or 1 is stored as
            // an unnamed enum value.
            dhcpMode = (TechDevice.enDHCPMode)GetAddpComWrapper().GetDhcpMode(deviceIndex);
        }

        //Get firmare version
        internal void GetVersion()
        {
            version = GetAddpComWrapper().GetVersion(deviceIndex).ToString();
        }

        //Get vendor id
        internal void GetVendorId()
        {
            vendorId = GetAddpComWrapper().GetVendorId(deviceIndex).ToString();
        }

        //Reboot device
        internal bool RebootDevice(string password)
        {
            // Any nonzero wrapper result counts as success. The password is passed to the device
            // as given.
            return GetAddpComWrapper().RebotDevice(deviceIndex, password) != 0;
        }

        //Change IP Address
        internal bool ChangeIpAddress(uint ipAdd, uint gatewayAdd, uint subnet, string password)
        {
            // The addresses are packed 32-bit values. Any nonzero wrapper result means success.
            if (GetAddpComWrapper().ChangeIpConfig(deviceIndex, ipAdd, gatewayAdd, subnet, password) != 0)
            {
                return true;
            }
            return false;
        }

        //Change IP Address to Automatic
        internal bool ChangeIpAddress_AutoChange(string password)
        {
            if (GetAddpComWrapper().AutomaticallyChangeIPConfig(deviceIndex, password) != 0)
            {
                return true;
            }
            return false;
        }

        public bool QueryNode()
        {
            // A zero result means the query failed; any other value means success.
            if (GetAddpComWrapper().GetQueryNode(deviceIndex) == 0)
            {
                return false;
            }
            return true;
        }

        internal void GetIsRunningHttps()
        {
            // Only the exact value 1 means HTTPS. Every other value, including 2 or -1, counts as
            // not running HTTPS.
            isRunningHttps = GetAddpComWrapper().GetIsRunningHttps(deviceIndex) == 1;
        }

    }
    #endregion Derived Classes for Two Slightly Different devices
}
