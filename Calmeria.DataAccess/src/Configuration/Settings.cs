/*
 * Exposes the LegacyPasswords flag, forwarding each read to SupportLibrary.Configuration.Settings.
 */
using Calmeria.Cargo.Configuration;

namespace Calmeria.DataAccess.Configuration
{
    public class Settings
    {
        public static bool LegacyPasswords { get { return SupportLibrary.Configuration.Settings.LegacyPasswords; } }
    }
}
