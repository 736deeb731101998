using System.Net;
using System.Net.Sockets;

namespace ZalriViaIOMethods
{
    /// <summary>
    /// Facts about this computer's network connection.
    /// </summary>
    public static class InternetConnectionMethods
    {
        /// <summary>
        /// The first IPv4 address of this computer, or an empty string when it has none.
        /// </summary>
        public static string GetIPAdressOfLocalComputer()
        {
            foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address.ToString();
                }
            }
            return string.Empty;
        }
    }
}
