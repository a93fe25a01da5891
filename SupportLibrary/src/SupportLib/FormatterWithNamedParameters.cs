using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SupportLibrary.SupportLib
{
    /// <summary>
    /// Fills named placeholders such as {commonConditions} or {0} from a dictionary. A placeholder
    /// without a value in the dictionary is left as it is.
    /// </summary>
    public class FormatterWithNamedParameters
    {
        private static readonly Regex Placeholder = new Regex(@"\{(\w+)\}", RegexOptions.Compiled);

        public string Format(string format, IDictionary<string, object> parameters)
        {
            if (format == null || parameters == null || parameters.Count == 0)
            {
                return format;
            }
            return Placeholder.Replace(format, match =>
                parameters.TryGetValue(match.Groups[1].Value, out var value)
                    ? Convert.ToString(value, CultureInfo.CurrentCulture)
                    : match.Value);
        }
    }

    /// <summary>
    /// Builds the message shown to a user from a message text and its parameters.
    /// </summary>
    public interface IUserMessageFormatter
    {
        string Format(string message, IDictionary<string, object> parameters);
    }

    /// <summary>
    /// Fills the message's named placeholders, e.g. {0} or {date}, from the parameters.
    /// </summary>
    public class NamedParamUserMessageFormatter : IUserMessageFormatter
    {
        private readonly FormatterWithNamedParameters _formatter = new FormatterWithNamedParameters();

        public string Format(string message, IDictionary<string, object> parameters)
        {
            return _formatter.Format(message, parameters);
        }
    }
}
