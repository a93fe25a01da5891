using System.Collections.Generic;

namespace SupportLibrary.Configuration
{
    static class ConfigurationHelpers
    {
        public static readonly Dictionary<string, string> OldConfigurationValueMap = new Dictionary<string, string>()
        {
            { "Valroren.Medina", "SupportLibrary"}
        };

        /// <summary>
        /// Applies every old-to-new pair as a plain ordinal replace, e.g. "Valroren.Medina.X"
        /// becomes "SupportLibrary.X". A null value throws.
        /// </summary>
        public static string GetStringWithOldConfValuesReplaced(string value)
        {
            var ret = value;
            foreach (var item in OldConfigurationValueMap)
            {
                ret = ret.Replace(item.Key, item.Value);
            }

            return ret;
        }
        
    }
}
