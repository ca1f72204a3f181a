/*
 * A Response that adds a free-text Message string.
 */
using System;

namespace si.renvilio.next.api_dll.models.invite
{
    public class InviteResponse : Response
    {
        public String Message { get; set; }
    }
}
