/*
 * Builds the user data file dorsaNix.xml once, from separate XML files in an
 * "ApartmentBuildingLayout" folder under the user data directory. It only runs when that folder
 * exists and the target file does not, so an existing file is never overwritten. Each source file
 * is optional, and whatever parts are found are gathered into one Configuration element with a
 * localized name and a new Guid. That element is saved as dorsaNix/Configurations/Configuration.
 * The command returns Succeeded regardless of what happened inside SafeExecute.
 */
namespace dorsaNix
{
    using System.IO;
    using System.Xml.Linq;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;

    // ReSharper disable once UnusedMember.Global
    /// <summary>
    /// Внешняя команда переноса данных пользователя
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class MigrateUserDataCommand : IExternalCommand
    {
        /// <summary>
        /// Метод запуска внешней команды
        /// </summary>
        /// <param name="commandData">Объект класса ExternalCommandData.</param>
        /// <param name="message">See Result.</param>
        /// <param name="elements">Comment.</param>
        /// <returns>See Result.</returns>
        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            SafeExecute.Execute(() =>
            {
                var configDirectory = Path.Combine(Constants.UserDataDirectory, "ApartmentBuildingLayout");
                var userDataFile = Path.Combine(Constants.UserDataDirectory, "dorsaNix.xml");

                // copy from Configuration directory
                if (Directory.Exists(configDirectory)
                    && !File.Exists(userDataFile))
                {
                    var configContent = new XElement("Configuration");
                    // The name is the localized word for "configuration" followed by " 1".
                    configContent.SetElementValue("Name", $"{Language.GetCommonItem("configuration")} 1");
                    configContent.SetElementValue("Id", System.Guid.NewGuid().ToString());

                    var filePath = Path.Combine(configDirectory, "Settings.xml");
                    if (File.Exists(filePath))
                    {
                        var settingsFile = XElement.Load(filePath);

                        var settings = settingsFile.Element("Settings");
                        if (settings != null)
                        {
                            // Adding an element that already has a parent clones it in LINQ to
                            // XML, so the Settings subtree is copied unchanged.
                            configContent.Add(settings);
                        }

                        var numberingSettings = settingsFile.Element("NumberingSettings");
                        if (numberingSettings != null)
                        {
                            // NumerateTargetParameter sits at the root of the old file and is
                            // moved into NumberingSettings. Without a NumberingSettings element,
                            // this parameter and the group parameters are dropped.
                            var targetParameter = settingsFile.Element("NumerateTargetParameter");
                            if (targetParameter != null)
                            {
                                numberingSettings.Add(targetParameter);
                            }

                            var groupParameters = settingsFile.Element("NumerateGroupParameters");
                            if (groupParameters != null)
                            {
                                // Each group entry whose NumerateGroup is Housing becomes a
                                // HousingGroup, and each Section entry becomes a SectionGroup,
                                // keeping only IsEnabled, IsEndToEnd and SortDirection. Any other
                                // group value is ignored, and two Housing entries produce two
                                // HousingGroup elements.
                                foreach (var groupParameter in groupParameters.Elements("NumerateGroupParameter"))
                                {
                                    if (groupParameter.Element("NumerateGroup")?.Value == "Housing")
                                    {
                                        var hg = new XElement("HousingGroup");
                                        var ie = groupParameter.Element("IsEnabled");
                                        // A missing child is simply left out of the new group
                                        // element.
                                        if (ie != null) hg.Add(ie);
                                        var iete = groupParameter.Element("IsEndToEnd");
                                        if (iete != null) hg.Add(iete);
                                        var sd = groupParameter.Element("SortDirection");
                                        if (sd != null) hg.Add(sd);
                                        numberingSettings.Add(hg);
                                    }

                                    if (groupParameter.Element("NumerateGroup")?.Value == "Section")
                                    {
                                        var hg = new XElement("SectionGroup");
                                        var ie = groupParameter.Element("IsEnabled");
                                        if (ie != null) hg.Add(ie);
                                        var iete = groupParameter.Element("IsEndToEnd");
                                        if (iete != null) hg.Add(iete);
                                        var sd = groupParameter.Element("SortDirection");
                                        if (sd != null) hg.Add(sd);
                                        numberingSettings.Add(hg);
                                    }
                                }
                            }

                            // NumberingSettings is added only after the groups are appended,
                            // because the clone made at Add time would not see later changes.
                            configContent.Add(numberingSettings);
                        }
                    }

                    filePath = Path.Combine(configDirectory, "DefaultParametersMap.xml");
                    if (File.Exists(filePath))
                    {
                        var defaultParametersMapFile = XElement.Load(filePath);
                        var defaultParametersMap = new XElement("DefaultParametersMap");
                        foreach (var entry in defaultParametersMapFile.Elements("ParameterMapEntry"))
                        {
                            // An entry without a Guid is skipped entirely. Other missing fields
                            // become empty strings in the renamed ParameterMapEntryDto.
                            if (entry.Element("Guid") == null)
                            {
                                continue;
                            }

                            var e = new XElement("ParameterMapEntryDto");
                            e.SetElementValue("KeyName", entry.Element("KeyName")?.Value ?? string.Empty);
                            e.SetElementValue("Guid", entry.Element("Guid")?.Value ?? string.Empty);
                            e.SetElementValue("UsedParameterName", entry.Element("UsedParameterName")?.Value ?? string.Empty);
                            defaultParametersMap.Add(e);
                        }

                        configContent.Add(defaultParametersMap);
                    }

                    filePath = Path.Combine(configDirectory, "RoomMatrix.xml");
                    if (File.Exists(filePath))
                    {
                        var roomMatricesFile = XElement.Load(filePath);
                        // Room matrices, flat type tables and typical floor tables are copied as
                        // whole subtrees when present and ignored otherwise.
                        var roomMatrices = roomMatricesFile.Element("RoomMatrices");
                        if (roomMatrices != null)
                        {
                            configContent.Add(roomMatrices);
                        }
                    }

                    filePath = Path.Combine(configDirectory, "FlatTypes.xml");
                    if (File.Exists(filePath))
                    {
                        var flatTypesFile = XElement.Load(filePath);
                        var flatTypes = flatTypesFile.Element("FlatTypeTables");
                        if (flatTypes != null)
                        {
                            configContent.Add(flatTypes);
                        }
                    }

                    filePath = Path.Combine(configDirectory, "TypicalFloors.xml");
                    if (File.Exists(filePath))
                    {
                        var typicalFloorsFile = XElement.Load(filePath);
                        var typicalFloorTables = typicalFloorsFile.Element("TypicalFloorTables");
                        if (typicalFloorTables != null)
                        {
                            configContent.Add(typicalFloorTables);
                        }
                    }

                    // Even when none of the source files exist, a configuration containing only
                    // Name and Id is saved.
                    var configurations = new XElement("Configurations");
                    configurations.Add(configContent);
                    var root = new XElement("dorsaNix");
                    root.Add(configurations);
                    root.Save(userDataFile);
                }
            });

            return Result.Succeeded;
        }
    }
}
