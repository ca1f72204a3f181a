using System.Linq;
using Microsoft.AspNetCore.Mvc;

namespace si.renvilio.next.common_mvc.errors
{
    public static class ModelStateExtensions
    {
        /// <returns>The message of the first model state error (or of its exception), else an empty string.</returns>
        public static string FindFirstModelStateError(this ControllerBase controller)
        {
            var error = controller.ModelState.Values.SelectMany(v => v.Errors).FirstOrDefault();
            if (error == null)
            {
                return string.Empty;
            }

            return string.IsNullOrEmpty(error.ErrorMessage) ? error.Exception?.Message ?? string.Empty : error.ErrorMessage;
        }
    }
}
