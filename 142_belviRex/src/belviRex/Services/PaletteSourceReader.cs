namespace belviRex.Services
{
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using belviRex.Enums;
    using belviRex.Formula;
    using belviRex.Models;

    /// <summary>
    /// Configuration file for the slide-out palette — read separately, without touching the command state
    /// </summary>
    internal class PaletteSourceReader
    {
        // ReSharper disable once InconsistentNaming
        /// <summary>Key in the user config store — the path to the configuration file</summary>
        public const string SourceFileKey = "PaletteSourceFile";

        /// <summary>State of reading the palette source</summary>
        public PaletteSourceState State { get; private set; } = PaletteSourceState.NotSelected;

        /// <summary>Path to the configuration file; empty if not selected</summary>
        public string FileName { get; }

        /// <summary>Reader of the palette source from the given file</summary>
        /// <param name="fileName">Path to the configuration file</param>
        public PaletteSourceReader(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Path to the configuration file from the user settings store
        /// </summary>
        public static string ReadSourceFileName()
        {
            string value = new UserConfigFileUtils(ModPlusConnector.Instance)
                .GetValue(SourceFileKey);
            App.Logger.LogInfo(
                $"Прочитан путь к файлу конфигураций: '{value}'",
                nameof(ReadSourceFileName));
            return value;
        }

        /// <summary>
        /// Loads configurations from the selected file. In other states — the result is null
        /// </summary>
        public PaletteSourceData Load()
        {
            var pluginName = ModPlusConnector.Instance.Name;
            // The checks run in order: empty path, organization rules, file existence, then
            // reading. Each failure sets its own state and returns null.
            if (string.IsNullOrEmpty(FileName))
            {
                App.Logger.LogWarning(
                    $"Путь к файлу конфигураций пуст. Настройки организации: " +
                    $"ConfigurationFile = '{OrganizationConfigFile.GetValue(pluginName, "ConfigurationFile")}', " +
                    $"ConfigurationsFolder = '{OrganizationConfigFile.GetValue(pluginName, "ConfigurationsFolder")}'",
                    nameof(Load));
                State = PaletteSourceState.NotSelected;
                return null;
            }

            // A stored path that the organization settings no longer allow is reported as Changed,
            // not Unavailable.
            if (!IsKnownToOrganizationSettings(FileName))
            {
                App.Logger.LogWarning(
                    $"Сохраненный путь '{FileName}' не соответствует настройкам организации. " +
                    $"ConfigurationFile = '{OrganizationConfigFile.GetValue(pluginName, "ConfigurationFile")}', " +
                    $"ConfigurationsFolder = '{OrganizationConfigFile.GetValue(pluginName, "ConfigurationsFolder")}'",
                    nameof(Load));
                State = PaletteSourceState.Changed;
                return null;
            }

            // Existence is checked first so a missing file gives Unavailable without reaching the
            // reader.
            if (!FileAvailabilityService.Exists(FileName))
            {
                App.Logger.LogWarning(
                    $"Файл конфигураций недоступен: '{FileName}'", nameof(Load));
                State = PaletteSourceState.Unavailable;
                return null;
            }

            try
            {
                var result = Read(FileName);
                State = PaletteSourceState.Ok;
                App.Logger.LogInfo(
                    $"Файл конфигураций прочитан: '{FileName}'. " +
                    $"Конфигураций: {result.Configurations?.Count ?? 0}",
                    nameof(Load));
                return result;
            }
            catch (Exception exception)
            {
                // Read errors are logged and give Unavailable; they are not thrown to the caller.
                App.Logger.Log(exception, ResultItemType.Error, nameof(Load));
                State = PaletteSourceState.Unavailable;
                return null;
            }
        }

        /// <summary>
        /// Reads common settings, the function name map and configurations from the specified file
        /// </summary>
        /// <param name="fileName">Path to the configuration file</param>
        public static PaletteSourceData Read(string fileName)
        {
            // Each section is read separately by name from one file; Load expects Configurations
            // may be null.
            var userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
            return new PaletteSourceData
            {
                CommonSettings = userSettingsService.GetFromFile<CommonSettings>(
                    fileName, "CommonSettings"),
                FunctionNameMapEntries = userSettingsService.GetFromFile<List<FunctionNameMapEntry>>(
                    fileName, "FunctionNameMapEntries"),
                Configurations = userSettingsService.GetFromFile<List<Configuration>>(
                    fileName, "Configurations")
            };
        }

        /// <summary>Marks that no configuration is available for the palette</summary>
        public void SetNoConfiguration()
            => State = PaletteSourceState.NoConfiguration;

        /// <summary>
        /// Whether the path is the local file, the organization configuration file
        /// or lies in the organization configurations folder
        /// </summary>
        private static bool IsKnownToOrganizationSettings(string fileName)
        {
            var pluginName = ModPlusConnector.Instance.Name;
            // The local per-user file is always allowed, whatever the organization settings.
            var localFile = Path.Combine(Constants.UserDataDirectory, $"{pluginName}.xml");
            if (PathEquals(fileName, localFile))
                return true;

            var organizationConfigurationFile = OrganizationConfigFile.GetValue(
                pluginName, "ConfigurationFile");
            if (!string.IsNullOrEmpty(organizationConfigurationFile)
                && PathEquals(fileName, organizationConfigurationFile))
            {
                return true;
            }

            var organizationConfigurationsFolder = OrganizationConfigFile.GetValue(
                pluginName, "ConfigurationsFolder");
            // With no folder configured, only the two exact files above are accepted.
            if (string.IsNullOrEmpty(organizationConfigurationsFolder))
                return false;

            try
            {
                // Only a direct child of the folder matches; files in subfolders are rejected.
                var directory = Path.GetDirectoryName(fileName);
                return PathEquals(directory, organizationConfigurationsFolder);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>Comparison of paths without case and trailing separators</summary>
        private static bool PathEquals(string a, string b)
        {
            // Empty paths never match, so an empty organization value can't make every path
            // allowed.
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
                return false;

            // Trailing separators are trimmed so "C:\\cfg\\" and "C:\\cfg" compare equal; the
            // paths are not otherwise normalized.
            var safeA = a.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var safeB = b.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(safeA, safeB, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Data read from the configuration file
        /// </summary>
        internal class PaletteSourceData
        {
            /// <summary>Common settings</summary>
            public CommonSettings CommonSettings { get; set; }

            /// <summary>Function name map from the file</summary>
            public List<FunctionNameMapEntry> FunctionNameMapEntries { get; set; }

            /// <summary>Configurations</summary>
            public List<Configuration> Configurations { get; set; }
        }
    }
}
