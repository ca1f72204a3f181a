using System;

namespace si.renvilio.next.common.exceptions
{
    /// <summary>
    /// An error answer (HTTP status code and body) of another service.
    /// </summary>
    public class MessageCodeException : Exception
    {
        public MessageCodeException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }
}
