using System.Text.RegularExpressions;
using ELVIRIA.Windows.Client.Infrastructure.Log;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    public static class Validations
    {
        // A local part, an @ and a domain with at least one dot, none of them holding spaces or
        // another @.
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$");

        /// <summary>
        /// True for a well-formed e-mail address.
        /// </summary>
        public static bool IsValidEmail(string address, ILogger logger)
        {
            if (address == null || !EmailPattern.IsMatch(address))
            {
                logger.LogInfo("'" + address + "' is not an e-mail address of the form name@domain.tld.");
                return false;
            }
            return true;
        }
    }
}
