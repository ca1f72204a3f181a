namespace si.renvilio.next.api_dll.models
{
    /// <summary>
    /// Contains request logic for End request.
    /// </summary>
    public class EndRequest : Request
    {
    }

    /// <summary>
    /// Contains response logic for End request.
    /// </summary>
    public class EndResponse : Response
    {
    }
}
