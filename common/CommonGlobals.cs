namespace si.renvilio.next.common
{
    /// <summary>
    /// Values shared by all Renvilio Next programs.
    /// </summary>
    public static class CommonGlobals
    {
        /// <summary>
        /// UDP port on which proxy_local announces its address (moved to 19355-19455 when taken).
        /// </summary>
        public static int LOCAL_BROADCAST_PORT = 19355;

        /// <summary>
        /// The oldest Renvilio version that Renvilio Next works with.
        /// </summary>
        public static string MINIMUM_RENVILIO_VERSION = "2021.1.0";
    }
}
