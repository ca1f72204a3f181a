using System.Collections.Generic;

namespace si.renvilio.next.common.exceptions
{
    /// <summary>
    /// Login error codes that Renvilio answers, and the messages that carry them to the client.
    /// </summary>
    public static class RenvilioException
    {
        public const string LOGIN_USER_DOESNT_EXIST = "LOGIN_USER_DOESNT_EXIST";
        public const string LOGIN_WRONG_PASSWORD = "LOGIN_WRONG_PASSWORD";
        public const string LOGIN_UNKNOWN_ERROR = "LOGIN_UNKNOWN_ERROR";
        public const string LOGIN_INVITE_FAILED = "LOGIN_INVITE_FAILED";

        private const string LOGIN_ERROR = "RENVILIO_LOGIN_ERROR";

        private static readonly Dictionary<string, string> _concreteErrors = new Dictionary<string, string>
        {
            [LOGIN_USER_DOESNT_EXIST] = "Uporabnik ne obstaja.",
            [LOGIN_WRONG_PASSWORD] = "Napačno geslo.",
            [LOGIN_UNKNOWN_ERROR] = "Neznana napaka pri prijavi.",
            [LOGIN_INVITE_FAILED] = "Povezava s programom Renvilio ni uspela."
        };

        public static string GET_LOGIN_ERROR(string code)
        {
            return $"{LOGIN_ERROR}|{code}";
        }

        public static bool IS_LOGIN_ERROR(string message)
        {
            return message != null && message.Contains(LOGIN_ERROR);
        }

        /// <summary>
        /// Gets the Slovene text for the code inside a login error message (which may be JSON-quoted).
        /// </summary>
        public static string GET_CONCRETE_ERROR(string message)
        {
            foreach (var error in _concreteErrors)
            {
                if (message.Contains(GET_LOGIN_ERROR(error.Key)))
                {
                    return error.Value;
                }
            }

            return message;
        }
    }
}
