/*
 * A Request with no extra fields, plus the constant message text INVITE.
 */
namespace si.renvilio.next.api_dll.models.invite
{
    public class InviteRequest : Request
    {
        public const string MSG = "INVITE";
    }
}
