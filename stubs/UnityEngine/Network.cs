// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
    /// <summary>The player's own place on the network: this machine's first IPv4 address that is up and not the loopback one.</summary>
    public static class Network
    {
        public static NetworkPlayer player
        {
            get
            {
                IPAddress address = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return new NetworkPlayer(address == null ? IPAddress.Loopback.ToString() : address.ToString());
            }
        }
    }

    public struct NetworkPlayer
    {
        readonly string m_ipAddress;

        public NetworkPlayer(string ipAddress)
        {
            m_ipAddress = ipAddress;
        }

        public string ipAddress
        {
            get { return m_ipAddress; }
        }
    }
}
