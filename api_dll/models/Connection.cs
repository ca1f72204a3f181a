namespace si.renvilio.next.api_dll.models
{
    /// <summary>
    /// Contains request logic for Connection request.
    /// </summary>
    public class ConnectionRequest : Request
    {
    }

    /// <summary>
    /// Contains response logic for Connection request.
    /// </summary>
    public class ConnectionResponse : Response
    {
        /// <summary>
        /// Null until assigned; it is returned as given, with no formatting.
        /// </summary>
        public string ConnectionString { get; set; }
    }
}
