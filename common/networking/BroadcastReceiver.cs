using System.Net;
using System.Net.Sockets;
using System.Text;

namespace si.renvilio.next.common.networking
{
    /// <summary>
    /// Listens on a UDP port (shared with other listeners) for one datagram.
    /// </summary>
    public class BroadcastReceiver
    {
        private readonly int _port;

        public BroadcastReceiver(int port)
        {
            _port = port;
        }

        /// <returns>The text of the first datagram, or null when none came within the given seconds.</returns>
        public string Receive(int seconds)
        {
            using (var client = new UdpClient())
            {
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                client.Client.Bind(new IPEndPoint(IPAddress.Any, _port));
                client.Client.ReceiveTimeout = seconds * 1000;
                try
                {
                    IPEndPoint sender = null;
                    return Encoding.UTF8.GetString(client.Receive(ref sender));
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
                {
                    return null;
                }
            }
        }
    }
}
