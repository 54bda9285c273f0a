/*
 * Revit application entry point that prepares room and flat calculation for the session. On
 * startup it converts legacy XML settings into one configuration file, loads the organization
 * configurations and selects the one whose Id is stored in the user config. It then creates the
 * compute and copy updaters and registers them with triggers on rooms. On the first Idling event
 * it initializes RevitInterop and subscribes to reload and synchronize events, which switch
 * IsSyncInWork on and off. Parameter lookups go through a per-document map, built once and cached
 * by document hash code; a key with no mapped parameter falls back to the predefined parameter.
 */
namespace dorsaNix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using DefinedData;
    using Enums;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using RenbeRia.Abstractions;
    using Models;
    using Services;
    using Utils;
    using Constants = ModPlusAPI.Constants;

    /// <summary>
    /// Класс приложения, определяющий расчет квартир и комнат
    /// </summary>
    public class App : IApplicationEntryPoint
    {
        /// <summary>
        /// Кэшированная конфигурация параметров
        /// </summary>
        private static readonly Dictionary<int, List<ParameterMapEntry>> ParameterMap = new Dictionary<int, List<ParameterMapEntry>>();
        
        /// <summary>
        /// Kept from OnStartup so the Idling handler can unsubscribe from the same controlled
        /// application it was added to.
        /// </summary>
        private UIControlledApplication _application;

        /// <summary>
        /// Backing field for IsComputeUpdaterOn. Reads come only from here; only the setter touches
        /// the user config file.
        /// </summary>
        private static bool _isComputeUpdaterOn;

        /// <summary>
        /// Выбранная конфигурация
        /// </summary>
        public static Configuration Configuration { get; set; }

        /// <summary>
        /// Обновление квартир при изменении имени или номера помещения
        /// </summary>
        public static FlatComputeUpdater FlatComputeUpdater { get; private set; }

        /// <summary>
        /// Обновление при добавлении помещений
        /// </summary>
        public static FlatCopyUpdater FlatCopyUpdater { get; private set; }
        
        /// <summary>
        /// Обновление квартир при создании и изменении помещения - включено?
        /// </summary>
        public static bool IsComputeUpdaterOn
        {
            get => _isComputeUpdaterOn;
            set
            {
                _isComputeUpdaterOn = value;
                // Every assignment is stored in the user config under the plugin name, so the
                // value read during OnStartup is written back at once, even when it has not
                // changed.
                UserConfigFile.SetValue(ModPlusConnector.Instance.Name, "IsComputeUpdaterOn", value.ToString(), true);
            }
        }

        /// <summary>
        /// Целевой параметр нумерации
        /// </summary>
        public static UsedParameter NumerateTargetParameter { get; set; }

        /// <summary>
        /// Идет ли синхронизация ?
        /// </summary>
        public static bool IsSyncInWork { get; private set; }

        /// <inheritdoc/>
        public void OnStartup(UIControlledApplication application)
        {
            // Stored before the try block so it is set even if a later startup step fails.
            _application = application;
            try
            {
                // Runs before configurations are loaded. Failures inside it are swallowed, so
                // startup continues either way.
                MigrateOldSettingsToConfiguration();

                // The handler gets the UIApplication as its sender, which RevitInterop needs; it
                // detaches itself after the first call.
                _application.Idling += ApplicationOnIdling;
                var configurations = new OrgSettingsService(ModPlusConnector.Instance)
                    .Load<List<Configuration>>("Configurations").ToList();
                // Initialization is called on every loaded configuration before one of them is
                // chosen.
                foreach (var c in configurations) 
                    c.Initialization();
                
                // A stored value that parses as a Guid selects the configuration with that Id,
                // falling back to the first one when none matches. A missing or unparsable value
                // also gives the first one. With no configurations, Configuration ends up null.
                if (System.Guid.TryParse(new UserConfigFileUtils(ModPlusConnector.Instance).GetValue("Configuration"), out var guid))
                {
                    Configuration = configurations.FirstOrDefault(c => c.Id == guid)
                                    ?? configurations.FirstOrDefault();
                }
                else
                {
                    Configuration = configurations.FirstOrDefault();
                }

                FlatComputeUpdater = new FlatComputeUpdater();
                // A missing or unparsable stored value gives false. The assignment goes through
                // the setter, so the result is also written back to the user config.
                IsComputeUpdaterOn = bool.TryParse(UserConfigFile.GetValue(ModPlusConnector.Instance.Name, "IsComputeUpdaterOn"), out var to) && to;
             
                // Both updater instances must exist before UpdatersOn, which registers each of
                // them.
                FlatCopyUpdater = new FlatCopyUpdater();
                
                // В начале сессии, чтобы обновления точно были, вызываем их
                UpdatersOn();
            }
            catch (Exception exception)
            {
                // Startup errors are shown to the user instead of reaching Revit. Steps after the
                // failing one are skipped, so for example the updaters may stay null.
                exception.ShowInExceptionBox();
            }
        }

        /// <inheritdoc/>
        public void OnShutdown(UIControlledApplication application)
        {
        }

        private void ApplicationOnIdling(object sender, IdlingEventArgs e)
        {
            // The subscriptions below are made once per session, once a UIApplication is
            // available.
            if (sender is UIApplication application)
            {
                RevitInterop.Init(application);
                // Idling fires repeatedly; unsubscribing here makes this setup run only once.
                _application.Idling -= ApplicationOnIdling;
                // The reloading and synchronizing events set IsSyncInWork to true, and the
                // matching completed events set it back to false.
                application.Application.DocumentReloadingLatest += ApplicationOnDocumentReloadingLatest;
                application.Application.DocumentReloadedLatest += ApplicationOnDocumentReloadedLatest;
                application.Application.DocumentSynchronizingWithCentral += ApplicationOnDocumentSynchronizingWithCentral;
                application.Application.DocumentSynchronizedWithCentral += ApplicationOnDocumentSynchronizedWithCentral;
                // Started only after RevitInterop has been initialized with the application.
                SelectFlatService.Start();
            }
        }
        
        /// <summary>
        /// Получить guid параметра из сохраненной карты или определенного (например, при первом запуске)
        /// </summary>
        /// <param name="keyName">Имя параметра из перечисления</param>
        /// <returns></returns>
        public static Guid GetParameterGuid(ParameterKeyName keyName)
        {
            // Resolves the map for the current Configuration. First throws when no entry has the
            // key, which happens when the map is empty because there is no document or it is a
            // family document.
            var parameterMapEntries = GetOrCreateParametersMap(Configuration);
            var item = parameterMapEntries.First(e => e.KeyName == keyName);
            // An entry with no UsedParameter, or an empty one, falls back to the Guid of the
            // predefined parameter with the same key.
            return item.UsedParameter is null || item.UsedParameter.IsEmpty
                ? DefinedParameters.GetParameter(keyName).Guid
                : item.UsedParameter.Guid;
        }

        /// <summary>
        /// Получить имя параметра из сохраненной карты или определенного (например, при первом запуске)
        /// </summary>
        /// <param name="keyName">Имя параметра из перечисления</param>
        /// <returns></returns>
        public static string GetParameterName(ParameterKeyName keyName)
        {
            // Same lookup and fallback as GetParameterGuid, but returns the parameter name.
            var parameterMapEntries = GetOrCreateParametersMap(Configuration);
            var item = parameterMapEntries.First(e => e.KeyName == keyName);
            return item.UsedParameter is null || item.UsedParameter.IsEmpty
                ? DefinedParameters.GetParameter(keyName).Name
                : item.UsedParameter.Name;
        }

        /// <summary>
        /// Запустить слежение на изменением
        /// </summary>
        public static void UpdatersOn()
        {
            // Both updaters react only to elements in the Rooms category.
            var filter = new ElementCategoryFilter(BuiltInCategory.OST_Rooms);
            // Registration is skipped when the updater is already registered, so repeated calls do
            // not add duplicate triggers.
            if (!UpdaterRegistry.IsUpdaterRegistered(FlatComputeUpdater.GetUpdaterId()))
            {
                // The second argument registers the updater as optional in the Revit updater
                // registry.
                UpdaterRegistry.RegisterUpdater(FlatComputeUpdater, true);
                // The compute updater fires when a room's Name or Number parameter changes.
                UpdaterRegistry.AddTrigger(FlatComputeUpdater.GetUpdaterId(), filter, Element.GetChangeTypeParameter(new ElementId(BuiltInParameter.ROOM_NAME)));
                UpdaterRegistry.AddTrigger(FlatComputeUpdater.GetUpdaterId(), filter, Element.GetChangeTypeParameter(new ElementId(BuiltInParameter.ROOM_NUMBER)));
            }

            if (!UpdaterRegistry.IsUpdaterRegistered(FlatCopyUpdater.GetUpdaterId()))
            {
                UpdaterRegistry.RegisterUpdater(FlatCopyUpdater, true);
                // The copy updater fires when a room element is added.
                UpdaterRegistry.AddTrigger(FlatCopyUpdater.GetUpdaterId(), filter, Element.GetChangeTypeElementAddition());
            }
        }
        
        /// <summary>
        /// Получить сохраненную или создать новую конфигурацию параметров
        /// </summary>
        /// <param name="configuration">Выбранная конфигурация</param>
        /// <returns></returns>
        public static List<ParameterMapEntry> GetOrCreateParametersMap(Configuration configuration)
        {
            // Without an active document, or for a family document, a new empty list is returned
            // and not cached.
            var doc = RevitInterop.Document;
            if (doc is null || doc.IsFamilyDocument)
                return new List<ParameterMapEntry>();

            // The cache key is the document's hash code. The configuration argument is not part of
            // the key, so a cached map is returned whichever configuration is passed.
            var hashCode = doc.GetHashCode();
            // An empty cached list counts as missing and is rebuilt.
            if (ParameterMap.TryGetValue(hashCode, out var parameterMap) && parameterMap.Count > 0)
            {
                return parameterMap;
            }

            // loaded custom parameters
            var loadedParameters = new DataStorageService().Load(doc);
            // If the document holds any stored entries, they are used for every defined parameter
            // and the configuration defaults are not consulted. A defined parameter absent from
            // the stored data then stays unmapped.
            var alreadyMappedLoadedParameters = loadedParameters.Any();

            // Shared parameters present in the document. An entry gets a UsedParameter only when
            // its Guid matches one of these.
            var exist = ElementSelectorService.GetExistSharedParameters().ToList();
            parameterMap = new List<ParameterMapEntry>();
            // One entry is created per defined parameter, so a built map has an entry for every
            // key; the First calls in the getters rely on this.
            foreach (var parameterInfo in DefinedParameters.Parameters)
            {
                var entry = new ParameterMapEntry(parameterInfo.KeyName);
                if (alreadyMappedLoadedParameters)
                {
                    var loaded = loadedParameters.FirstOrDefault(d => d.DefinedParameterGuid == parameterInfo.Guid);
                    if (loaded != null)
                    {
                        // Stored records link a defined Guid to a document Guid. The name is taken
                        // from the document's shared parameter definition.
                        var sharedParameterElement = exist.FirstOrDefault(p => p.GuidValue == loaded.DocumentParameterGuid);
                        if (sharedParameterElement != null)
                        {
                            entry.UsedParameter = new UsedParameter(
                                sharedParameterElement.GetDefinition().Name, 
                                sharedParameterElement.GuidValue);
                        }
                    }
                }
                else
                {
                    // Configuration defaults are matched by key. For example, a default with Guid
                    // G and name N maps to UsedParameter(N, G) only if the document has a shared
                    // parameter with Guid G; otherwise the entry stays unmapped and the getters
                    // fall back to the predefined parameter.
                    var configurationParameterDto = configuration.DefaultParametersMap
                        .FirstOrDefault(e => e.KeyName == entry.KeyName);
                    if (configurationParameterDto != null)
                    {
                        // Проверка, что в документе есть этот параметр
                        var sharedParameterElement = exist.FirstOrDefault(p => p.GuidValue == configurationParameterDto.Guid);
                        if (sharedParameterElement != null)
                        {
                            entry.UsedParameter = 
                                new UsedParameter(
                                    configurationParameterDto.UsedParameterName, 
                                    configurationParameterDto.Guid);
                        }
                    }
                }
                
                parameterMap.Add(entry);
            }

            // Dictionary.Add throws on a duplicate key. The key can already be present here when
            // an empty cached list is being replaced.
            if (ParameterMap.ContainsKey(hashCode))
                ParameterMap.Remove(hashCode);

            ParameterMap.Add(hashCode, parameterMap);

            return parameterMap;
        }

        /// <summary>
        /// Перезаписать кэшированную конфигурацию
        /// </summary>
        /// <param name="parameterMapEntries">Карта параметров</param>
        public static void RewriteCachedParametersMap(List<ParameterMapEntry> parameterMapEntries)
        {
            // Does nothing without an active document. Unlike GetOrCreateParametersMap, it does
            // not exclude family documents.
            var doc = RevitInterop.Document;
            if (doc is null)
                return;

            // The indexer inserts or replaces the entry. Only the in-memory cache changes; nothing
            // is written to the document here.
            var hashCode = doc.GetHashCode();
            ParameterMap[hashCode] = parameterMapEntries;
        }
        
        private static void ApplicationOnDocumentReloadedLatest(object sender, DocumentReloadedLatestEventArgs e)
        {
            // Reload finished, so the synchronization flag is cleared.
            IsSyncInWork = false;
        }

        private static void ApplicationOnDocumentReloadingLatest(object sender, DocumentReloadingLatestEventArgs e)
        {
            // Set while the document reloads the latest changes from central.
            IsSyncInWork = true;
        }
        
        private static void ApplicationOnDocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs e)
        {
            // Synchronization finished, so the flag is cleared.
            IsSyncInWork = false;
        }

        private static void ApplicationOnDocumentSynchronizingWithCentral(object sender, DocumentSynchronizingWithCentralEventArgs e)
        {
            // Set for the duration of synchronizing with central.
            IsSyncInWork = true;
        }

        private void MigrateOldSettingsToConfiguration()
        {
            try
            {
                // Runs only when the old folder exists and the new file does not. Because the
                // folder is deleted at the end, the conversion happens at most once.
                var oldSettingsDirPath = Path.Combine(Constants.UserDataDirectory, "ApartmentBuildingLayout");
                var newSettingsFilePath = Path.Combine(Constants.UserDataDirectory, "dorsaNix.xml");
                if (Directory.Exists(oldSettingsDirPath) && !File.Exists(newSettingsFilePath))
                {
                    // The converted configuration gets the localized common name followed by " 1",
                    // and a new Guid.
                    var configXml = new XElement("Configuration");
                    configXml.SetElementValue("Name", Language.GetCommonItem("configuration") + " 1");
                    configXml.SetElementValue("Id", Guid.NewGuid().ToString());

                    var settingsFile = Path.Combine(oldSettingsDirPath, "Settings.xml");
                    if (File.Exists(settingsFile))
                    {
                        // The Settings element is copied unchanged.
                        var xml = XElement.Load(settingsFile);
                        var settings = xml.Element("Settings");
                        if (settings != null)
                        {
                            configXml.Add(settings);
                        }

                        var numberingSettings = xml.Element("NumberingSettings");
                        if (numberingSettings != null)
                        {
                            // NumerateTargetParameter and NumerateGroupParameters are read from
                            // the root of Settings.xml, not from inside NumberingSettings, and are
                            // then moved into the numbering element.
                            var targetDocument = xml.Element("NumerateTargetParameter");
                            if (targetDocument is not null)
                            {
                                numberingSettings.Add(targetDocument);
                            }

                            var numerateGroupParameters = xml.Element("NumerateGroupParameters");
                            if (numerateGroupParameters is not null)
                            {
                                // A group whose NumerateGroup is "Housing" becomes HousingGroup
                                // and one with "Section" becomes SectionGroup. IsEnabled,
                                // IsEndToEnd and SortDirection are copied when present. Groups
                                // with any other value are dropped.
                                foreach (var numerateGroupParameter in numerateGroupParameters.Elements("NumerateGroupParameter"))
                                {
                                    if (numerateGroupParameter.Element("NumerateGroup")?.Value == "Housing")
                                    {
                                        var housingGroup = new XElement("HousingGroup");
                                        var isEnabled = numerateGroupParameter.Element("IsEnabled");
                                        if (isEnabled is not null) housingGroup.Add(isEnabled);
                                        var isEndToEnd = numerateGroupParameter.Element("IsEndToEnd");
                                        if (isEndToEnd is not null) housingGroup.Add(isEndToEnd);
                                        var sortDirection = numerateGroupParameter.Element("SortDirection");
                                        if (sortDirection is not null) housingGroup.Add(sortDirection);
                                        numberingSettings.Add(housingGroup);
                                    }
                                    
                                    if (numerateGroupParameter.Element("NumerateGroup")?.Value == "Section")
                                    {
                                        var housingGroup = new XElement("SectionGroup");
                                        var isEnabled = numerateGroupParameter.Element("IsEnabled");
                                        if (isEnabled is not null) housingGroup.Add(isEnabled);
                                        var isEndToEnd = numerateGroupParameter.Element("IsEndToEnd");
                                        if (isEndToEnd is not null) housingGroup.Add(isEndToEnd);
                                        var sortDirection = numerateGroupParameter.Element("SortDirection");
                                        if (sortDirection is not null) housingGroup.Add(sortDirection);
                                        numberingSettings.Add(housingGroup);
                                    }
                                }
                            }
                            
                            configXml.Add(numberingSettings);
                        }
                    }

                    settingsFile = Path.Combine(oldSettingsDirPath, "DefaultParametersMap.xml");
                    if (File.Exists(settingsFile))
                    {
                        var xml = XElement.Load(settingsFile);
                        var defaultParametersMap = new XElement("DefaultParametersMap");
                        // Each entry is renamed to ParameterMapEntryDto. Entries without a Guid
                        // are skipped; a missing KeyName or UsedParameterName becomes an empty
                        // string.
                        foreach (var parameterMapEntry in xml.Elements("ParameterMapEntry"))
                        {
                            if ( parameterMapEntry.Element("Guid") is null )
                                continue;
                            
                            var map = new XElement("ParameterMapEntryDto");
                            map.SetElementValue("KeyName", parameterMapEntry.Element("KeyName")?.Value ?? string.Empty);
                            map.SetElementValue("Guid", parameterMapEntry.Element("Guid")?.Value ?? string.Empty);
                            map.SetElementValue("UsedParameterName", parameterMapEntry.Element("UsedParameterName")?.Value ?? string.Empty);
                            defaultParametersMap.Add(map);
                        }
                        
                        configXml.Add(defaultParametersMap);
                    }

                    settingsFile = Path.Combine(oldSettingsDirPath, "RoomMatrix.xml");
                    if (File.Exists(settingsFile))
                    {
                        // RoomMatrices, FlatTypeTables and TypicalFloorTables are each copied only
                        // when both the file and the element exist.
                        var roomMatrix = XElement.Load(settingsFile);
                        var roomMatrices = roomMatrix.Element("RoomMatrices");
                        if (roomMatrices != null)
                        {
                            configXml.Add(roomMatrices);
                        }
                    }

                    settingsFile = Path.Combine(oldSettingsDirPath, "FlatTypes.xml");
                    if (File.Exists(settingsFile))
                    {
                        var flatTypes = XElement.Load(settingsFile);
                        var flatTypeTables = flatTypes.Element("FlatTypeTables");
                        if (flatTypeTables != null)
                        {
                            configXml.Add(flatTypeTables);
                        }
                    }

                    settingsFile = Path.Combine(oldSettingsDirPath, "TypicalFloors.xml");
                    if (File.Exists(settingsFile))
                    {
                        var typicalFloors = XElement.Load(settingsFile);
                        var typicalFloorTables = typicalFloors.Element("TypicalFloorTables");
                        if (typicalFloorTables is not null)
                        {
                            configXml.Add(typicalFloorTables);
                        }
                    }

                    // Resulting layout: dorsaNix/Configurations/Configuration.
                    var parentConfigurations = new XElement("Configurations");
                    // Resulting layout: dorsaNix, then Configurations, then a single
                    // Configuration.
                    parentConfigurations.Add(configXml);
                    var root = new XElement("dorsaNix");
                    root.Add(parentConfigurations);
                    // Saving happens before deleting. If the save throws, the old folder remains
                    // and the conversion is tried again on the next startup.
                    root.Save(newSettingsFilePath);
                    // Recursive delete. If it fails, the new file already exists, so the
                    // conversion is not repeated.
                    Directory.Delete(oldSettingsDirPath, true);
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }
    }
}
