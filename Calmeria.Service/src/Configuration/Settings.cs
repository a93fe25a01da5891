/*
 * Passes the data-access layer's LegacyPasswords flag through to service-layer code unchanged.
 */
using Calmeria.Cargo.Configuration;
using Calmeria.DataAccess.Configuration;

namespace Calmeria.Service.Configuration 
{
    internal class Settings
    {
        public static bool LegacyPasswords => DataAccess.Configuration.Settings.LegacyPasswords;
    }
}
