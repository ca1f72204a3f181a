/*
 * Login body checked by data annotations: UserName 1 to 50 characters, Password 1 to 20,
 * DeviceIdentifier optional.
 */
using System.ComponentModel.DataAnnotations;

namespace si.renvilio.next.proxy_local.models
{
    public class LoginViewModel
    {
        /// <summary>
        /// Message for a 60-character name: "The User name must be at least 1 and at max 50
        /// characters long."
        /// </summary>
        [Required]
        [StringLength(50, ErrorMessage = "The {0} must be at least {2} and at max {1} characters long.", MinimumLength = 1)]
        [Display(Name = "User name")]
        public string UserName { get; set; }

        [Required]
        [StringLength(20, ErrorMessage = "The {0} must be at least {2} and at max {1} characters long.", MinimumLength = 1)]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }

        public string DeviceIdentifier { get; set; }
    }
}
