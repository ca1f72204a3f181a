using System;

namespace common.exceptions
{
    /// <summary>
    /// Renvilio refused the login; the message holds RenvilioException's login error.
    /// </summary>
    public class RenvilioLoginException : Exception
    {
        public RenvilioLoginException(string message) : base(message)
        {
        }
    }
}
