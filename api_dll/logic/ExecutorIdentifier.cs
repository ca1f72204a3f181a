/*
 * Builds the client key by joining device identifier, tax number, PoslovnoLeto and user name with
 * no separator, then lower-casing the result.
 */
using si.renvilio.next.common_proxy_standard.models;

namespace si.renvilio.next.api_dll.logic
{
    public class ExecutorIdentifier
    {
        public static string FromDllInfo(DllInfo info)
        {
            return string.Concat(info.DeviceIdentifier, info.TaxNumber, info.PoslovnoLeto, info.UserName).ToLower();
        }
    }
}
