/*
 * Base response holding a Method value; the other response types extend it.
 */
using si.renvilio.next.executor.models;

namespace si.renvilio.next.api_dll.models
{
    public class Response
    {
        public Method Method { get; set; }
    }
}
