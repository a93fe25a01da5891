using Calmeria.Cargo.Configuration;
using System.Collections.Generic;

namespace Calmeria.Service.Configuration {
    /// <summary>
    /// Per-user settings store; single-value and multiple-value settings use separate methods.
    /// </summary>
    public interface IConfigurationService {
        List<ConfigurationCargo> GetUserSpecificSettings(string userName);

        /// <summary>
        /// Kun til bruk i Audit, ellers bruk GetUserSpecificSettings.
        /// </summary>
        List<string> GetMultipleValueSettingValues(string userName, string valueName);

        /// <summary>
        /// Lagrer en ny innstilling. Validerer at type er korrekt (hvis mulig) først.
        /// </summary>
        void SaveSetting(ConfigurationCargo cargo);

        /// <summary>
        /// A setting is identified by user, name and domain together, so all three are needed to
        /// delete one.
        /// </summary>
        void DeleteSingleSetting(string username, string settingName, string domainName);

        /// <summary>
        /// Denne metoden oppdaterer en eksisterende innstilling. Legger til i historikken.
        /// </summary>
        void UpdateSetting(ConfigurationCargo cargo);

        /// <summary>
        /// Oppdaterer en ansatts flerverdig innstilling.
        /// </summary>
        void UpdateManyMultipleValueSettings(string userName, string valueName, List<string> newValues);

        /// <summary>
        /// Removes every value of the named multiple-value setting for that user.
        /// </summary>
        void DeleteAllMultipleValueSettings(string userName, string valueName);

        /// <summary>
        /// Returns a list even for a single-value setting, so callers must handle zero or several
        /// matches.
        /// </summary>
        List<ConfigurationCargo> GetSingleValueSettingForUser(string userName, string settingName, string domainName);
    }
}
