/*
 * Sends one fixed UTF-8 message over UDP from a background thread, again after each delay in
 * milliseconds, for as long as the process runs; every Start call adds another such thread.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace si.renvilio.next.common.networking
{
    /// <summary>
    /// Sends a message by UDP every delay milliseconds, in the background.
    /// </summary>
    public class Broadcaster
    {
        private readonly byte[] _message;
        private readonly int _delay;
        private readonly bool _broadcast;
        private readonly IPEndPoint _endPoint;

        public Broadcaster(string message, int port, int delay, bool broadcast = true, IPEndPoint endPoint = null)
        {
            _message = Encoding.UTF8.GetBytes(message);
            _delay = delay;
            _broadcast = broadcast;
            // A given endPoint wins and port is then unused; otherwise the target is the broadcast
            // address on that port.
            _endPoint = endPoint ?? new IPEndPoint(IPAddress.Broadcast, port);
        }

        public void Start()
        {
            // A background thread does not keep the process alive, so the endless loop ends when
            // the process does.
            new Thread(() =>
            {
                using (var client = new UdpClient { EnableBroadcast = _broadcast })
                {
                    while (true)
                    {
                        try
                        {
                            client.Send(_message, _message.Length, _endPoint);
                        }
                        catch (SocketException)
                        {
                            // no network now: the next round tries again
                        }

                        Thread.Sleep(_delay);
                    }
                }
            }) { IsBackground = true }.Start();
        }
    }
}
