/*
 * Converts dimension-by-line configurations from an older shared XML settings file into this
 * plugin's user settings. It runs only when the old file exists and the new file does not. It
 * reads each saved configuration with its category flags, writes the list through
 * UserSettingsService and then deletes the old file. TryGetNameEnum maps stored category names,
 * including older display names, to CategoryHandlerName values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using mprDimByLine.Enum;
using mprDimByLine.Models;
using ModPlusAPI;
using ModPlusAPI.Services;

namespace mprDimByLine.Services
{
    internal static class MigrateConfigurationService
    {
        public static void Migrate()
        {
            SafeExecute.Execute(() =>
            {
                var oldCommonSetPath = Path.Combine(
                    Constants.UserDataDirectory,
                    "DimConfigurations",
                    "PlanDimensionsSettings.xml");

                var newSetPath = Path.Combine(Constants.UserDataDirectory, "mprDimByLine.xml");
                // Skips when there is nothing to migrate or the target file already exists.
                if (!File.Exists(oldCommonSetPath) || File.Exists(newSetPath))
                    return;

                var configurations = new List<Configuration>();

                XElement xmlConfigurationAll = XElement.Load(oldCommonSetPath);
                var xmlConfigurations = xmlConfigurationAll.Element("ByLineConfigurations");
                // Without a ByLineConfigurations section, the old file is left in place and
                // nothing is written.
                if (xmlConfigurations == null)
                    return;

                foreach (XElement xmlConfig in xmlConfigurations.Elements("ByLineConfiguration"))
                {
                    // id
                    var id = Guid.TryParse(xmlConfig.Attribute("Id")?.Value, out var id1) ? id1 : Guid.Empty;
                    // A missing or unparseable Id becomes Guid.Empty, and such entries are
                    // dropped, as are entries with a blank name.
                    if (id == Guid.Empty)
                        continue;

                    var reqName = xmlConfig.Attribute("Name")?.Value;
                    if (string.IsNullOrWhiteSpace(reqName))
                        continue;

                    var newConfiguration = new Configuration
                    {
                        Id = id,
                        Name = reqName
                    };

                    // Add category handler
                    foreach (XElement xmlCat in xmlConfig.Elements("Category"))
                    {
                        // reqName is reused for the category name; an unmapped name drops only
                        // that category, not the configuration.
                        reqName = xmlCat.Attribute("Name")?.Value;
                        if (!TryGetNameEnum(reqName, out var name))
                            continue;
                        // Each flag is true only when its attribute is present and parses to true;
                        // a missing or malformed value gives false.
                        newConfiguration.CategoryHandlers.Add(
                            new CategoryHandler
                            {
                                Name = name,
                                DimIt = bool.TryParse(
                                            xmlCat.Attribute("DimIt")?.Value,
                                            out var b) && b,
                                BySideFaces = bool.TryParse(
                                                  xmlCat.Attribute("BySideFaces")?.Value,
                                                  out b)
                                              && b,
                                ByCenter = bool.TryParse(
                                               xmlCat.Attribute("ByCenter")?.Value,
                                               out b)
                                           && b
                            });
                    }

                    configurations.Add(newConfiguration);
                }

                // Saved only after every entry is read; if Set throws, the delete below does not
                // run and the old file stays.
                new UserSettingsService("mprDimByLine")
                    .Set(configurations, "Configurations");

                File.Delete(oldCommonSetPath);
            });
        }

        /// <summary>
        /// Tries the exact enum member name first, e.g. CurtainWalls, then the listed display names
        /// such as Curtain Walls; anything else returns false with categoryHandlerName at the
        /// default value left by the failed parse.
        /// </summary>
        private static bool TryGetNameEnum(string name, out CategoryHandlerName categoryHandlerName)
        {
            if (System.Enum.TryParse(name, out categoryHandlerName))
                return true;
            if (name == "Curtain Walls")
            {
                categoryHandlerName = CategoryHandlerName.CurtainWalls;
                return true;
            }

            if (name == "Curtain Walls: Panels")
            {
                categoryHandlerName = CategoryHandlerName.CurtainWallsPanels;
                return true;
            }

            if (name == "Curtain Walls: Mullions")
            {
                categoryHandlerName = CategoryHandlerName.CurtainWallsMullions;
                return true;
            }

            if (name == "Curtain Grid Lines")
            {
                categoryHandlerName = CategoryHandlerName.CurtainGridLines;
                return true;
            }

            if (name == "IFC rebar")
            {
                categoryHandlerName = CategoryHandlerName.IfcRebar;
                return true;
            }

            return false;
        }
    }
}
