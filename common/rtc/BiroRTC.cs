using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using si.renvilio.next.common.serialization;
using si.renvilio.rtc.common;

namespace si.renvilio.rtc
{
    /// <summary>
    /// The message bus between the processes of this machine. Every peer binds one UDP port with address
    /// reuse and sends each message as one JSON datagram to 127.255.255.255, so that every peer receives it.
    /// The peer events are declared for the subscribers; this bus keeps no list of peers and raises none.
    /// </summary>
    public class BiroRTC
    {
        private const int PORT = 50600;
        private static readonly IPEndPoint BUS = new IPEndPoint(IPAddress.Parse("127.255.255.255"), PORT);

        private readonly string _guid = Guid.NewGuid().ToString();
        private UdpClient _client;

        public event EhComMessage MessageReceived;
        public event EhComPeerNotification PeerJoined;
        public event EhComPeerNotification PeerLeft;
        public event EhComPeerNotification PeerTimeout;

        public void Start()
        {
            _client = new UdpClient { EnableBroadcast = true };
            _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _client.Client.Bind(new IPEndPoint(IPAddress.Any, PORT));
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public void Send(BiroRTCMessage message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Serializer.ToJson(new Datagram { from = _guid, message = message }));
            _client.Send(bytes, bytes.Length, BUS);
        }

        public void Stop()
        {
            _client.Close();
        }

        private void Receive()
        {
            while (true)
            {
                Datagram datagram;
                try
                {
                    IPEndPoint sender = null;
                    datagram = Serializer.FromJson<Datagram>(Encoding.UTF8.GetString(_client.Receive(ref sender)));
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception)
                {
                    continue;
                }

                if (datagram?.message == null || datagram.from == _guid)
                {
                    continue;
                }

                MessageReceived?.Invoke(datagram.message);
            }
        }

        private class Datagram
        {
            public string from;
            public BiroRTCMessage message;
        }
    }
}
