/*
 * Reads and writes typed configuration settings for a user through a configuration service, with
 * each setting held as a ConfigurationCargo whose stored string and DataType name are turned into
 * a typed Value. When UserName is set, lookups use the list cached by GetUserSpecificSettings, so
 * that call must come before any read. When UserName is null, each call queries the database
 * service directly. A missing setting falls back to a cargo built from the caller's control value,
 * which is returned without being saved. SaveSetting picks delete, single-value or multi-value
 * persistence depending on which of value and values is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Configuration;
using Calmeria.Cargo.Felles;

namespace Calmeria.Service.Configuration
{
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "?")]
    public class ConfigurationManagerService : AbstractService
    {
        /// <summary>
        /// Cache of cargoes, null until GetUserSpecificSettings or a SaveSetting call without
        /// UserName fills it; the cached branches of the getters dereference it without a null
        /// check.
        /// </summary>
        private List<ConfigurationCargo> _configurationCargoes;
        private readonly IConfigurationService _service;

        /// <summary>
        /// A non-null UserName switches the getters to the cached list; a null one makes them use
        /// the userName parameter and query the database on each call.
        /// </summary>
        public string UserName { get; set; }

        public ConfigurationManagerService()
        {
            _service = new ConfigurationDBService();
        }
        public ConfigurationManagerService(string userName)
        {
            _service = new ConfigurationDBService();
            UserName = userName;
        }

        /// <summary>
        /// Returns the typed value of one setting, or the control value (normalized through the
        /// string round trip) when none is stored; the control value also fixes the type the result
        /// must have.
        /// </summary>
        public dynamic GetSetting(dynamic controlValue, string userName, string settingName, bool transformToLowerCase, string domainName = "Default", string groupName = "Default")
        {
            if (UserName == null)
            {
                ConfigurationDBService service = new ConfigurationDBService();
                List<ConfigurationCargo> configurationCargoes = service.GetSingleValueSettingForUser(userName, settingName, domainName);
                configurationCargoes = DetermineSettingValueTypes(configurationCargoes);

                // Matches on group as well as name and domain, so a row in another group counts as
                // missing here.
                ConfigurationCargo cargo = configurationCargoes.FirstOrDefault(x => x.SettingName == settingName && x.DomainName == domainName && x.GroupName == groupName);
                if (cargo == null)
                {
                    // The fallback is built from controlValue itself, e.g. controlValue true with
                    // transformToLowerCase gives SettingValue "true", DataType "Boolean" and Value
                    // true.
                    cargo = new ConfigurationCargo(domainName, groupName, userName, settingName, ParseSettingValueToString(controlValue, transformToLowerCase), controlValue.GetType().Name.ToString());
                    cargo.Value = DetermineSettingValueType(cargo);
                }

                // A stored "Boolean" setting read with a string control value throws, because the
                // runtime types differ.
                if (cargo.Value.GetType() != controlValue.GetType())
                {
                    throw new Exception("Wrong value type.");
                }
                if(cargo.Value == null)
                {
                    throw new Exception("Value may not be null");
                }
                return cargo.Value;
            }
            else
            {
                // SingleOrDefault ignores the group and throws if two cached cargoes share name
                // and domain.
                ConfigurationCargo cargo = _configurationCargoes.SingleOrDefault(x => x.SettingName == settingName && x.DomainName == domainName);
                if (cargo == null)
                {
                    cargo = new ConfigurationCargo(domainName, groupName, UserName, settingName, ParseSettingValueToString(controlValue, transformToLowerCase), controlValue.GetType().Name.ToString());
                    cargo.Value = DetermineSettingValueType(cargo);
                }

                if (cargo.Value.GetType() != controlValue.GetType())
                {
                    throw new Exception("Wrong value type.");
                }
                if(cargo.Value == null)
                {
                    throw new Exception("Value may not be null");
                }
                return cargo.Value;
            }
        }

        /// <summary>
        /// Builds one Setting per single-value name in order, then, in the uncached branch only,
        /// one per multi-value name; absent single values default to controlValue as in GetSetting.
        /// </summary>
        public List<Setting> GetManySettings(dynamic controlValue, string userName, string[] normalValueNames, string[] multipleValueNames, bool transformToLowerCase, string domainName = "Default", string groupName = "Default")
        {
            List<Setting> settings = new List<Setting>();

            if (UserName == null)
            {
                ConfigurationDBService service = new ConfigurationDBService();
                List<ConfigurationCargo> configurationCargoes = null;
                // With no single-value names the list stays null, which is harmless because the
                // following loop does not run.
                if (normalValueNames.Length > 0)
                {
                    configurationCargoes = service.GetManySingleValueSettingsForUser(userName, normalValueNames, domainName);
                    configurationCargoes = DetermineSettingValueTypes(configurationCargoes);
                }

                foreach (String settingName in normalValueNames)
                {
                    ConfigurationCargo cargo = configurationCargoes.SingleOrDefault(x => x.SettingName == settingName && x.DomainName == domainName);
                    if (cargo == null)
                    {
                        cargo = new ConfigurationCargo(domainName, groupName, userName, settingName, ParseSettingValueToString(controlValue, transformToLowerCase), controlValue.GetType().Name.ToString());
                        cargo.Value = DetermineSettingValueType(cargo);
                    }
                    if (cargo.Value.GetType() != controlValue.GetType())
                    {
                        throw new Exception("Wrong value type.");
                    }
                    if (cargo.Value == null)
                    {
                        throw new Exception("Value may not be null");
                    }
                    // The typed value goes back to text, so a Boolean true becomes "True" even if
                    // stored as "true".
                    settings.Add(new Setting() { Name = settingName, Value = cargo.Value.ToString(), Domain = domainName });
                }

                if (multipleValueNames == null)
                {
                    return settings;
                }

                // The dictionary indexer below throws KeyNotFoundException for any requested name
                // the service did not return.
                Dictionary<string, List<string>> multiSettingsDictionary = service.GetManyMultipleValueSettingsValues(userName, multipleValueNames);

                foreach (String multiSettingName in multipleValueNames)
                {
                    settings.Add(new Setting() { Name = multiSettingName, Values = multiSettingsDictionary[multiSettingName], Domain = domainName });
                }
                return settings;
            }
            else
            {
                // In cached mode multipleValueNames is ignored and only single-value settings are
                // returned.
                for (int i = 0; i < normalValueNames.Length; i++)
                {
                    ConfigurationCargo cargo = _configurationCargoes.SingleOrDefault(x => x.SettingName == normalValueNames[i] && x.DomainName == domainName);
                    if (cargo == null)
                    {
                        cargo = new ConfigurationCargo(domainName, groupName, UserName, normalValueNames[i], ParseSettingValueToString(controlValue, transformToLowerCase), controlValue.GetType().Name.ToString());
                        cargo.Value = DetermineSettingValueType(cargo);
                    }

                    if (cargo.Value.GetType() != controlValue.GetType())
                    {
                        throw new Exception("Wrong value type.");
                    }
                    if (cargo.Value == null)
                    {
                        throw new Exception("Value may not be null");
                    }
                    settings.Add(new Setting() { Name = normalValueNames[i], Value = cargo.Value.ToString(), Domain = domainName });
                }
            }
            return settings;
        }

        /// <summary>
        /// Fills the cache for UserName and types every entry; does nothing when UserName is null,
        /// leaving any earlier cache in place.
        /// </summary>
        public void GetUserSpecificSettings()
        {
            if (UserName == null)
            {
                return;
            }

            _configurationCargoes = _service.GetUserSpecificSettings(UserName);
            DetermineSettingValueTypes();
        }

        /// <summary>
        /// Passes straight to the service; it neither reads nor updates the cache.
        /// </summary>
        public List<string> GetSettingValues(string userName, string valueName)
        {
            return _service.GetMultipleValueSettingValues(userName, valueName);
        }

        public void SetUserName(string userName)
        {
            this.UserName = userName;
        }


        /// <summary>
        /// Both value and values null means delete the single setting and all multi-value entries
        /// for this name; otherwise a non-null values list wins over value.
        /// </summary>
        public void SaveSetting(string settingName, string userName, dynamic value, string domainName, bool transformToLowerCase, string groupName = "Default", List<string> values = null)
        {
            if (values == null && value == null)
            {
                //if its not in the DB its fine, if it is it gets deleted.
                DeleteSingleSetting(settingName, userName, domainName);
                _service.DeleteAllMultipleValueSettings(userName, settingName);
            }
            else if(values == null)
            {
                // The cache is replaced by this one setting's rows, so a later cached lookup of
                // another setting will not find it.
                if (UserName == null)//if there is no username, settings need to be fetched again.
                {
                    _configurationCargoes = _service.GetSingleValueSettingForUser(userName, settingName, domainName);
                    _configurationCargoes = DetermineSettingValueTypes(_configurationCargoes);

                    SaveSingleSetting(settingName, userName, value, domainName, transformToLowerCase, groupName);
                }
                else
                {
                    // The UserName property is used here, not the userName argument, so the saved
                    // row belongs to the cached user.
                    SaveSingleSetting(settingName, UserName, value, domainName, transformToLowerCase, groupName);
                }
            }
            else
            {
                SaveMultipleSettings(settingName, userName, values);
            }
        }

        /// <summary>
        /// Deletes from the store, then drops matching entries from the cache if it has been
        /// loaded; ?. makes this a no-op on a null cache.
        /// </summary>
        private void DeleteSingleSetting(string settingName, string username, string domainName)
        {
            _service.DeleteSingleSetting(username, settingName, domainName);
            _configurationCargoes?.RemoveAll(x => x.SettingName == settingName && x.UserName == username && x.DomainName == domainName);
        }

        /// <summary>
        /// An empty list is treated like a null one and clears every stored value for the name.
        /// </summary>
        private void SaveMultipleSettings(string settingName, string userName, List<string> values)
        {
            if (values == null || values.Count == 0)
            {
                _service.DeleteAllMultipleValueSettings(userName, settingName);
                return;
            }
            _service.UpdateManyMultipleValueSettings(userName, settingName, values);
        }
        /// <summary>
        /// Looks up by name, user, domain and group; a match is updated in place in the cache and
        /// in the store, otherwise a new cargo is added to both.
        /// </summary>
        private void SaveSingleSetting(string settingName, string userName, dynamic value, string domainName, bool transformToLowerCase, string groupName = "Default")
        {
            ConfigurationCargo cargo = _configurationCargoes.SingleOrDefault(x => x.SettingName == settingName && x.UserName == userName && x.DomainName == domainName && x.GroupName == groupName);
            if (cargo == null)
            {
                // The DataType comes from the runtime type name, e.g. "Boolean" or "String", and
                // must parse as a ValueTypeEnum member when the value is read back.
                Save(new ConfigurationCargo(domainName, groupName, userName, settingName, ParseSettingValueToString(value, transformToLowerCase), value.GetType().Name.ToString()));
            }
            else
            {
                cargo.Value = value;
                cargo.SettingValue = ParseSettingValueToString(value, transformToLowerCase);
                Update(cargo);
            }
        }

        /// <summary>
        /// Types the cargo, appends it to the given list and persists it through the given service,
        /// returning the same cargo.
        /// </summary>
        private ConfigurationCargo Save(ConfigurationCargo cargo, List<ConfigurationCargo> configurationCargoes, IConfigurationService service)
        {
            cargo.Value = DetermineSettingValueType(cargo);
            configurationCargoes.Add(cargo);
            
            service.SaveSetting(cargo);

            return cargo;
        }

        /// <summary>
        /// Same as the overload above but on the instance cache and service; the cache must already
        /// be non-null.
        /// </summary>
        private ConfigurationCargo Save(ConfigurationCargo cargo)
        {
            cargo.Value = DetermineSettingValueType(cargo);
            _configurationCargoes.Add(cargo);

            _service.SaveSetting(cargo);
            return cargo;
        }

        private void Update(ConfigurationCargo cargo, IConfigurationService service)
        {
            service.UpdateSetting(cargo);
        }

        private void Update(ConfigurationCargo cargo)
        {
            _service.UpdateSetting(cargo);
        }

        /// <summary>
        /// Maps the value's runtime type name to ValueTypeEnum; Enum.Parse throws for names that
        /// are not members. Only Boolean and String produce text, e.g. true with lowercasing gives
        /// "true", and every other member gives "".
        /// </summary>
        private string ParseSettingValueToString(dynamic value, bool transformToLowerCase)
        {
            Type type = value.GetType();
            switch ((ValueTypeEnum)Enum.Parse(typeof(ValueTypeEnum), type.Name))
            {
                case ValueTypeEnum.Boolean:
                    return (transformToLowerCase ? value.ToString().ToLower() : value.ToString());
                case ValueTypeEnum.String:
                    return (transformToLowerCase ? value.ToString().ToLower() : value.ToString());
                default:
                    return "";
            }
        }

        private List<ConfigurationCargo> DetermineSettingValueTypes(List<ConfigurationCargo> configurationCargoes)
        {
            foreach (ConfigurationCargo cargo in configurationCargoes)
            {
                cargo.Value = DetermineSettingValueType(cargo);
            }

            return configurationCargoes;
        }

        private void DetermineSettingValueTypes()
        {
            foreach (ConfigurationCargo cargo in _configurationCargoes)
            {
                cargo.Value = DetermineSettingValueType(cargo);
            }
        }

        /// <summary>
        /// Sets cargo.Value from SettingValue according to DataType and also returns it, so callers
        /// that assign the result write the same value twice.
        /// </summary>
        private dynamic DetermineSettingValueType(ConfigurationCargo cargo)
        {
            switch ((ValueTypeEnum)Enum.Parse(typeof(ValueTypeEnum), cargo.DataType))
            {
                case ValueTypeEnum.Boolean:
                    // bool.Parse accepts "true" or "True" in any casing and throws on anything
                    // else, including the empty string.
                    cargo.Value = bool.Parse(cargo.SettingValue);
                    break;
                case ValueTypeEnum.String:
                    cargo.Value = cargo.SettingValue;
                    break;
                default:
                    // Other enum members get a null Value.
                    cargo.Value = null;
                    break;
            }
            return cargo.Value;
        }
    }
}
