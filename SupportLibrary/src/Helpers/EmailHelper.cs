using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace SupportLibrary.Helpers
{
    /// <summary>
    /// The rules for a person's e-mail address: one address of the form name@domain.tld, no spaces.
    /// </summary>
    public static class EmailHelper
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.Compiled);

        /// <summary>
        /// True when the address has the form of an e-mail address; an empty or missing address is
        /// valid only when allowEmpty is set.
        /// </summary>
        public static bool IsPersonsEmailValid(string email, bool allowEmpty)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return allowEmpty;
            }

            return EmailPattern.IsMatch(email.Trim());
        }

        /// <summary>
        /// Adds a failure for key "Email" on target to results when the address breaks the rules of
        /// IsPersonsEmailValid.
        /// </summary>
        public static void ValidatePersonEmail(string email, ValidationResults results, object target, bool allowEmpty)
        {
            if (!IsPersonsEmailValid(email, allowEmpty))
            {
                results.AddResult(new ValidationResult(string.IsNullOrWhiteSpace(email) ? "An e-mail address is required." : "The e-mail address is not valid.", target, "Email", null, null));
            }
        }
    }
}
