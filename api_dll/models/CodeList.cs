namespace si.renvilio.next.api_dll.models
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Contains request logic for CodeList request.
    /// </summary>
    public class CodeListRequest : ParametersRequest
    {
        /// <summary>
        /// Gets or sets the requested page.
        /// </summary>
        [Required]
        public int Page { get; set; }
    }

    /// <summary>
    /// Contains response logic for CodeList request.
    /// </summary>
    public class CodeListResponse : ParametersResponse
    {
        /// <summary>
        /// Has no initializer, so it serializes as null unless the handler assigns it.
        /// </summary>
        public Data Data { get; set; }
    }

    /// <summary>
    /// Contains master group object structure.
    /// </summary>
    public class CodeListGroup : ParametersGroup
    {
    }

    /// <summary>
    /// Contains element object structure.
    /// </summary>
    public class CodeListElement : ParametersElement
    {
    }
}
