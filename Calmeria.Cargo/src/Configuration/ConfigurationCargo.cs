/*
 * Holds configuration settings in two shapes. ConfigurationCargo identifies a setting by domain,
 * group, user and name, with a string value and data type, plus an untyped Value. Setting holds a
 * named value with an optional list of values and an error message.
 */
using System;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Collections.Generic;
// ReSharper disable InconsistentNaming

namespace Calmeria.Cargo.Configuration
{
    [Serializable]
    public class ConfigurationCargo
    {
        /// <summary>
        /// There is no parameterless constructor, so every instance starts with all six strings
        /// passed in and Value null.
        /// </summary>
        public ConfigurationCargo(string domainName, string groupName, string userName, string settingName, string settingValue, string dataType)
        {
            this.DomainName = domainName;
            this.GroupName = groupName;
            this.UserName = userName;
            this.SettingName = settingName;
            this.SettingValue = settingValue;
            this.DataType = dataType;
        }

        public string DomainName { get; set; }

        public string GroupName { get; set; }

        public string UserName { get; set; }

        public string SettingName { get; set; }

        /// <summary>
        /// SettingValue and Value are separate auto-properties, so setting one does not change the
        /// other.
        /// </summary>
        public string SettingValue { get; set; }

        /// <summary>
        /// Only used when returning from web service
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Used to set and serialize the setting
        /// </summary>
        [IgnoreDataMember]
        public object Value { get; set; }
    }

    [Serializable]
    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public List<string> Values { get; set; }
        public string ErrorMessage { get; set; }
    }
}
