using System.Linq;
using System.Net.NetworkInformation;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// The network address of this machine.
    /// </summary>
    public class LocalMacOper
    {
        /// <summary>
        /// The MAC address of the first working network card other than the loopback, as
        /// XX-XX-XX-XX-XX-XX; "" when there is none.
        /// </summary>
        public string GetCurrentMac()
        {
            byte[] mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .FirstOrDefault(b => b.Length > 0);
            return mac == null ? string.Empty : string.Join("-", mac.Select(b => b.ToString("X2")));
        }
    }
}
