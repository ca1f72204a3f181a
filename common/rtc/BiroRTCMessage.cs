namespace si.renvilio.rtc.common
{
    public delegate void EhComMessage(BiroRTCMessage message);

    public delegate void EhComPeerNotification(string guid);

    /// <summary>
    /// A message on the BiroRTC bus: its type ("DLL"), command ("REQ|guid|id|" or "RES|guid|id|") and arguments.
    /// </summary>
    public class BiroRTCMessage
    {
        public string type;
        public string command;
        public string arguments;
    }
}
