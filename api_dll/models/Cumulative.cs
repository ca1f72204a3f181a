namespace si.renvilio.next.api_dll.models
{
    /// <summary>
    /// Contains request logic for Cumulative request.
    /// </summary>
    public class CumulativeRequest : ParametersRequest
    {
    }

    /// <summary>
    /// Contains response logic for Cumulative request.
    /// </summary>
    public class CumulativeResponse : ParametersResponse
    {
        /// <summary>
        /// The Excel content travels as a string and stays null until assigned.
        /// </summary>
        public string ExcelData { get; set; }
    }
    
    /// <summary>
    /// Contains master group object structure.
    /// </summary>
    public class CumulativeGroup : ParametersGroup
    {
    }

    /// <summary>
    /// Contains element object structure.
    /// </summary>
    public class CumulativeElement : ParametersElement
    {
    }
}
