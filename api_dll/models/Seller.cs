/*
 * Extends Company with a phone number, empty by default; Invoice prints it only when it is set.
 */
namespace si.renvilio.next.api_dll.models
{
    public class Seller : Company
    {
        public string PhoneNumber { get; set; } = string.Empty;
    }
}
