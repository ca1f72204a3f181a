/*
 * Request and response models for ID scanning. The scanned document element translates the
 * incoming sex and document-type names into short codes as they are set. Empty defaults make
 * [Required] reject values that are missing or unrecognised.
 */
namespace si.renvilio.next.api_dll.models
{
    using System.ComponentModel.DataAnnotations;
    using System.Collections.Generic;

    /// <summary>
    /// Contains request logic for IdScanning request.
    /// </summary>
    public class IdScanningRequest : Request
    {
        /// <summary>
        /// A missing Element fails model validation.
        /// </summary>
        [Required]
        public IdScanningElement Element { get; set; }
    }

    /// <summary>
    /// Contains response logic for IdScanning request.
    /// </summary>
    public class IdScanningResponse : Response
    {
    }

    /// <summary>
    /// Contains auxiliary classes for IdScanning request.
    /// </summary>
    public class IdScanningElement
    {
        /// <summary>
        /// The backing fields start empty, so a value that is never matched stays empty and fails
        /// [Required].
        /// </summary>
        private string _sex = string.Empty;
        private string _documentType = string.Empty;
        /// <summary>
        /// Lookup is case-sensitive: "Man" becomes "-1" and "Woman" becomes "0", while "man" is
        /// ignored.
        /// </summary>
        private readonly Dictionary<string, string> _sexes = new Dictionary<string, string>
        {
            ["Man"] = "-1",
            ["Woman"] = "0"
        };

        /// <summary>
        /// "IdentityCard" becomes "I" and "Passport" becomes "P".
        /// </summary>
        private readonly Dictionary<string, string> _documentTypes = new Dictionary<string, string>
        {
            ["IdentityCard"] = "I",
            ["Passport"] = "P"
        };
        
        [Required]
        public string FirstName { get; set; } = string.Empty;

        [Required]
        public string LastName { get; set; } = string.Empty;

        [Required]
        public string Sex
        {
            get => _sex;
            set
            {
                if (_sexes.ContainsKey(value))
                {
                    _sex = _sexes[value];
                }
            }
        }

        [Required]
        public string DocumentType
        {
            get => _documentType;
            set
            {
                if (_documentTypes.ContainsKey(value))
                {
                    _documentType = _documentTypes[value];
                }
            }
        }

        [Required]
        public string DocumentNumber { get; set; } = string.Empty;

        [Required]
        public string Country { get; set; } = string.Empty;

        /// <summary>
        /// The date is kept as a string, and its format is not checked here.
        /// </summary>
        [Required]
        public string DateOfBirth { get; set; } = string.Empty;
    }
}
