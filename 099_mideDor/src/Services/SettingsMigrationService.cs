/*
 * Moves an old-format "Settings" element in the mideDor.xml file in the ModPlus user data folder
 * to GeneralSettings/Configurations, renamed to SettingsConfiguration, and saves the file. It does
 * nothing when the file, the old element, or an existing GeneralSettings is found as described
 * below.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace mideDor.Services
{
    internal static class SettingsMigrationService
    {
        internal static void Migrate()
        {
            try
            {
                var settingsPath = Path.Combine(ModPlusAPI.Constants.UserDataDirectory, "mideDor.xml");

                if (!File.Exists(settingsPath))
                {
                    return;
                }

                var root = XElement.Load(settingsPath);
                var oldSettingsConfigurations = root.Element("Settings");
                if (oldSettingsConfigurations == null)
                {
                    return;
                }

                var generalSettings = root.Element("GeneralSettings");

                // If GeneralSettings already exists, nothing is changed or saved, even though the
                // old Settings element is still present.
                if (generalSettings == null)
                {
                    generalSettings = new XElement("GeneralSettings");
                    var configurations = new XElement("Configurations");
                    // The XElement copy constructor makes a deep copy under the new name, so the
                    // original can then be removed from root.
                    configurations.Add(new XElement(oldSettingsConfigurations) { Name = "SettingsConfiguration" });
                    oldSettingsConfigurations.Remove();
                    generalSettings.Add(configurations);
                    root.Add(generalSettings);

                    root.Save(settingsPath);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
