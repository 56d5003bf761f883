/*
 * Reads local network details: the first address that DNS returns for this machine's host name,
 * and the hardware address of the first network interface that is up.
 */
using System;
using System.Net;
using System.Net.Sockets;


namespace MitaRel.Common.Helpers
{
    public static class TsNetworkHelpers
    {
        public static IPAddress GetLocalIP()
        {
            try
            {
                string HostName = Dns.GetHostName(); //Getting Host Name
                IPHostEntry HostEntry = Dns.GetHostEntry(HostName); //Getting IP entry based on Host Name
                IPAddress[] addressList = HostEntry.AddressList; //Getting IP Address List
                if (addressList.Length <= 0)
                {
                    throw new Exception("Local address list is empty");
                }
                // The order of AddressList comes from the resolver, so this first entry may be an
                // IPv6 address.
                return addressList[0];
            }
            catch (Exception exc)
            {
                throw new Exception("Error while getting local ip address",  exc);
            }
        }

        /// <summary>
        /// The first interface that is up in enumeration order wins, and its address is given as
        /// hex digits without separators; the result is an empty string when no interface is up.
        /// </summary>
        public static string GetFirstLocalMAC()
        {
            string macAddresses = "";

            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    macAddresses += nic.GetPhysicalAddress().ToString();
                    break;
                }
            }

            return macAddresses;
        }

    }
}
