using System;
using System.Net;
using System.Runtime.InteropServices;

namespace Calranex.Utility
{
    /// <summary>
    /// A collection of networking utilities I find useful for this
    /// set of tools
    /// </summary>
    public static class NetworkingFunctions
    {

        //DLL import to call to the ARP Table
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        static extern int SendARP(
                  int destIp,      //  IP Address to find
                  int srcIP,   //  IP of Sender
                  byte[] macAddr,  //  Byte Array address returned
                  ref uint physicalAddreLen); // Length of the data

        /// <summary>
        /// Fetch the MAC address of a given hostname via the IP address.
        /// </summary>
        /// <param name="pIpAddress">IP Address to find a MAC for.</param>
        /// <param name="pMacAddress"></param>
        public static bool GetMacFromIpAddress(string pIpAddress, out string pMacAddress)
        {
            Logger.Log($@"[debug] Entering GetMacFromIpAddress in NetworkingFunctions,cs", true, false, false, true, false, false, false);
            pMacAddress = "";
            try
            {
                IPAddress ipAddress = IPAddress.Parse(pIpAddress);
                
                //send the ARP request
                byte[] mac_addr = new byte[6];
                uint len = (uint)mac_addr.Length;

                if (SendARP(BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0), 0, mac_addr, ref len) != 0)
                {
                    Logger.Log($@"(warning) call to ARP failed in GetMacFromIpAddress on NetworkingFunctions.cs. IP={pIpAddress}", true, true, false, false, false, false, false);
                    return false;
                }

                for (int i = 0; i < len; i++)
                {
                    pMacAddress = pMacAddress + mac_addr[i].ToString("x2");
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Log($@"(warning) call to fet MAC failed in GetMacFromIpAddress. IP={pIpAddress}, Error={ex.Message}", true, true, false, false, false, false, false);
                return false;
            }
        }

    }

}
