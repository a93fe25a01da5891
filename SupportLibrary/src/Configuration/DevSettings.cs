/*
 * Lets a debugging run override two settings, the visually-impaired state and the language, from a
 * separate "developer.config" file. Each public getter returns the caller's value unchanged unless
 * debugging is true. When debugging, it reads the matching appSettings key and uses that value
 * unless the key is missing or set to "default". The config file is located and opened again on
 * every read, so edits made while the program runs are picked up.
 */
using System;
using System.Configuration;
using System.IO;

namespace SupportLibrary.Configuration
{
    public static class DevSettings
    {
        private static readonly string visuallyImpaired = "visuallyImpaired";
        private static readonly string language = "language";
        private const string defaultValue = "default";

        public static bool GetVisuallyImpairedState(bool existingState, bool debugging)
        {
            if (!debugging) return existingState;

            string visuallyImpairedFromConfig = GetValueFromDevConf(visuallyImpaired);

            const string defaultStr = defaultValue;
            // Convert.ToBoolean accepts only "true" or "false" in any letter case, so any other
            // text in the setting throws FormatException instead of falling back to existingState.
            var result = visuallyImpairedFromConfig != null && visuallyImpairedFromConfig != defaultStr ? Convert.ToBoolean(visuallyImpairedFromConfig) : existingState;
            return result;
        }

        public static string GetLanguage(string existingLanguage, bool debugging) 
        {
            if (!debugging) return existingLanguage;

            string languageFromConfig = GetValueFromDevConf(language);
            string result = languageFromConfig != null && languageFromConfig != defaultValue ? languageFromConfig : existingLanguage;
            return result;
        }

        private static string GetValueFromDevConf(string valueName)
        {
            var devConfigFile = GetConfigFile();

            // When no developer.config exists, this returns null, and both getters keep the
            // caller's value.
            if (!devConfigFile.HasFile) return null;

            return devConfigFile.AppSettings.Settings[valueName]?.Value;
        }

        private static System.Configuration.Configuration GetConfigFile()
        {
			// APP_CONFIG_FILE holds the path of the running application's config file; when that
			// data slot is empty, the application base directory is used instead.
			string existingConfigPath = AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE") as string;

			if (existingConfigPath != null)
			{
				// The developer config sits in the same folder as the app config, whatever that file is named.
				existingConfigPath = Path.Combine(Path.GetDirectoryName(existingConfigPath), "developer.config");
			}
			else
			{
				existingConfigPath = Path.Combine(AppContext.BaseDirectory, "developer.config");
			}

			var configFileMap = new ExeConfigurationFileMap()
            {
                ExeConfigFilename = existingConfigPath
            };
            return ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
        }

        public static bool DeveloperConfigExists()
        {
            return GetConfigFile().HasFile;
        }
    }
}
