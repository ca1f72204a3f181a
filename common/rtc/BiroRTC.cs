using System;
using System.Collections.Generic;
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
    /// </summary>
    public class BiroRTC
    {
        private const int PORT = 50600;
        private static readonly IPEndPoint BUS = new IPEndPoint(IPAddress.Parse("127.255.255.255"), PORT);

        private readonly string _guid = Guid.NewGuid().ToString();
        private readonly HashSet<string> _peers = new HashSet<string>();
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
            Send(new Datagram { from = _guid, message = message });
        }

        public void Stop()
        {
            Send(new Datagram { from = _guid, left = true });
            _client.Close();
        }

        private void Send(Datagram datagram)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Serializer.ToJson(datagram));
            _client.Send(bytes, bytes.Length, BUS);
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

                if (datagram?.from == null || datagram.from == _guid)
                {
                    continue;
                }

                if (datagram.left)
                {
                    _peers.Remove(datagram.from);
                    PeerLeft?.Invoke(datagram.from);
                    continue;
                }

                if (_peers.Add(datagram.from))
                {
                    PeerJoined?.Invoke(datagram.from);
                }

                MessageReceived?.Invoke(datagram.message);
            }
        }

        private class Datagram
        {
            public string from;
            public bool left;
            public BiroRTCMessage message;
        }
    }
}
