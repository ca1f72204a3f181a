namespace si.renvilio.next.common_proxy_standard.models
{
    /// <summary>
    /// The SQL server that Renvilio's database is on.
    /// </summary>
    public class Info
    {
        public string SqlServer { get; set; }

        public string SqlPassword { get; set; }
    }

    /// <summary>
    /// Who calls api_dll and with which Renvilio settings; sent URL-encoded as the 'info' header.
    /// </summary>
    public class DllInfo : Info
    {
        public string Token { get; set; }

        public bool Global { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string DeviceIdentifier { get; set; }

        public string PoslovnoLeto { get; set; }

        public string TaxNumber { get; set; }

        public string Mode { get; set; }

        public int Fiscalization { get; set; }

        public string FilePath { get; set; }
    }
}
