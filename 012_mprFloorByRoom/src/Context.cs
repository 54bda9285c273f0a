/*
 * Drives the settings window. It keeps the configurations and general settings, persists them
 * through an organization settings store and, on request, gathers rooms and passes the checked
 * configurations to FloorCreateService. Every add or removal in Configurations, and every property
 * change of a hooked configuration, triggers a full Save and re-raises
 * IsContainsAnyCheckedAndValidConfiguration. Load must run after construction to bring back stored
 * configurations, and OnClosedCommand saves once more and disposes the store. Floor types of the
 * active document are cached in a static field that each new Context clears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;

namespace mprFloorByRoom
{
    internal class Context : ObservableObject
    {
        private readonly IList<Room> _preSelectedRooms;
        /// <summary>
        /// Shared between Context and every Configuration through the static GetFloorTypes; null
        /// means the types have not been read yet.
        /// </summary>
        private static List<FloorType> _floorTypes;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="Context"/>
        /// </summary>
        public Context(IList<Room> preSelectedRooms)
        {
            _preSelectedRooms = preSelectedRooms;
            // Clearing the cache makes the next GetFloorTypes call read the types of the current
            // document rather than those of an earlier run.
            _floorTypes = null;
            
            StorageFile = new OrgSettingsService(ModPlusConnector.Instance);
            Configurations = new ObservableCollection<Configuration>();
            Configurations.CollectionChanged += ConfigurationsOnCollectionChanged;

            if (_preSelectedRooms != null && _preSelectedRooms.Any())
            {
                IsVisibleCreateFloorsByPreSelectedRoomsCommand = true;
                // The header appends the room count; three pre-selected rooms give the localized
                // text followed by " (3)".
                CreateFloorsByPreSelectedRoomsCommandHeader = $"{Language.GetItem("t8")} ({_preSelectedRooms.Count})";
            }
            else
            {
                IsVisibleCreateFloorsByPreSelectedRoomsCommand = false;
                CreateFloorsByPreSelectedRoomsCommandHeader = string.Empty;
            }
        }

        /// <summary>
        /// Файл настроек
        /// </summary>
        public OrgSettingsService StorageFile { get; }

        /// <summary>
        /// Конфигурации для создания полов по помещениям
        /// </summary>
        public ObservableCollection<Configuration> Configurations { get; }

        /// <summary>
        /// Общие настройки
        /// </summary>
        public GeneralSettings GeneralSettings { get; private set; }

        /// <summary>
        /// Команда добавления новой конфигурации
        /// </summary>
        public ICommand AddNewConfigurationCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SafeExecute.Execute(() =>
                    {
                        var conf = new Configuration();
                        // Hooking PropertyChanged before the add means later edits to the new
                        // configuration are saved, while the add itself saves through
                        // CollectionChanged.
                        conf.PropertyChanged += ConfigurationOnPropertyChanged;
                        Configurations.Add(conf);
                    });
                });
            }
        }

        /// <summary>
        /// Команда удаления конфигурации
        /// </summary>
        public ICommand RemoveConfigurationCommand
        {
            get
            {
                return new RelayCommand<Configuration>(configuration =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // Unhooking stops a removed configuration from triggering saves if it
                        // changes later.
                        configuration.PropertyChanged -= ConfigurationOnPropertyChanged;
                        Configurations.Remove(configuration);
                    });
                });
            }
        }

        /// <summary>
        /// Установлена хотя бы одна конфигурация, которая будет обработана
        /// </summary>
        public bool IsContainsAnyCheckedAndValidConfiguration => 
            Configurations.Any(c => c.IsChecked && c.IsValid);

        /// <summary>
        /// Команда срабатывает при закрытии окна
        /// </summary>
        public ICommand OnClosedCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SafeExecute.Execute(() =>
                    {
                        foreach (var configuration in Configurations)
                        {
                            // Walking from the end keeps RemoveAt from shifting rules not yet
                            // checked; with rules A, B and C where B is invalid, index 1 is
                            // removed and A at index 0 is still visited.
                            for (var index = configuration.ParameterCopyRules.Count - 1; index >= 0; index--)
                            {
                                var parameterCopyRule = configuration.ParameterCopyRules[index];
                                if (!parameterCopyRule.Valid)
                                    configuration.ParameterCopyRules.RemoveAt(index);
                            }
                        }
                        
                        // Save writes through StorageFile, so it has to come before StorageFile is
                        // disposed.
                        Save();
                        StorageFile.Dispose();
                    });
                });
            }
        }

        /// <summary>
        /// Команда создания полов
        /// </summary>
        public ICommand CreateFloorsCommand
        {
            get
            {
                return new RelayCommand<ElementSelectionArgs>(args =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // Cancelling a room pick throws OperationCanceledException, which the
                        // catch below swallows, so the window is closed and nothing is created,
                        // with no error shown.
                        try
                        {
                            // The window is closed before rooms are collected or picked.
                            args.Window.Close();

                            // WholeProject collects rooms from the active graphical view only,
                            // Manual asks the user to pick, and Active reuses the rooms selected
                            // before the command started; any other scope value throws.
                            var rooms = args.Scope switch
                            {
                                ElementsSelectionScope.WholeProject => GetRoomsOnView().ToList(),
                                ElementsSelectionScope.Manual => PickRooms().ToList(),
                                ElementsSelectionScope.Active => _preSelectedRooms.ToList(),
                                _ => throw new ArgumentOutOfRangeException()
                            };

                            // Only the IsChecked flag selects which configurations are passed on
                            // here.
                            new FloorCreateService().Create(
                                Configurations.Where(c => c.IsChecked),
                                GeneralSettings,
                                rooms);
                        }
                        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                        {
                            // ignored
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Видимость команды создания полов по ранее выбранным помещениям
        /// </summary>
        public bool IsVisibleCreateFloorsByPreSelectedRoomsCommand { get; }

        /// <summary>
        /// Заголовок для команды создания полов по ранее выбранным помещениям
        /// </summary>
        public string CreateFloorsByPreSelectedRoomsCommandHeader { get; }

        /// <summary>
        /// Команда установки значения смещения от уровня
        /// в соответствии со значением толщины типа пола 
        /// </summary>
        public ICommand SetLevelOffsetFromFloorTypeThicknessCommand
        {
            get
            {
                return new RelayCommand<Configuration>(configuration =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // _floorTypes is filled whenever a Configuration is constructed, because
                        // its constructor calls GetFloorTypes; a FloorType with no match leaves
                        // LevelOffset unchanged.
                        var floorType = _floorTypes.FirstOrDefault(t => t.Name == configuration.FloorType);
                        if (floorType != null)
                        {
                            // The default thickness is read in Revit's internal feet, converted
                            // with FtToMm and rounded to a whole number, so a converted 152.4
                            // becomes 152. Setting LevelOffset raises PropertyChanged, which saves
                            // the configuration.
                            configuration.LevelOffset =
                                (int)Math.Round(
                                    floorType.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM)
                                    .AsDouble()
                                    .FtToMm());
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Загрузка ранее выбранных конфигураций
        /// </summary>
        public void Load() => SafeExecute.Execute(() =>
        {
            var configs = StorageFile.Load<List<Configuration>>("Configurations");

            if (configs != null)
            {
                // The collection handler is detached during the bulk add; otherwise each added
                // item would call Save and write a partial list, along with GeneralSettings that
                // has not been loaded yet.
                Configurations.CollectionChanged -= ConfigurationsOnCollectionChanged;
                foreach (var conf in configs)
                {
                    conf.PropertyChanged += ConfigurationOnPropertyChanged;
                    Configurations.Add(conf);
                }

                Configurations.CollectionChanged += ConfigurationsOnCollectionChanged;
            }

            // Raised here by hand because the detached handler did not announce the loaded items.
            OnPropertyChanged(nameof(IsContainsAnyCheckedAndValidConfiguration));

            GeneralSettings = StorageFile.Load<GeneralSettings>("GeneralSettings");
            OnPropertyChanged(nameof(GeneralSettings));
        });

        /// <summary>
        /// Типы полов
        /// </summary>
        public static List<FloorType> GetFloorTypes()
        {
            // The ??= assignment queries the document only while the cache is null; the list holds
            // floor element types sorted by name.
            return _floorTypes ??=
                new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                    .WhereElementIsElementType()
                    .OfCategory(BuiltInCategory.OST_Floors)
                    .OfType<FloorType>()
                    .OrderBy(t => t.Name, new OrdinalStringComparer())
                    .ToList();
        }

        private void ConfigurationOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
            SafeExecute.Execute(() =>
            {
                // Any property change rewrites both stored entries, not just the configuration
                // that changed.
                Save();
                OnPropertyChanged(nameof(IsContainsAnyCheckedAndValidConfiguration));
            });

        private void Save()
        {
            StorageFile.Save(Configurations.ToList(), "Configurations");
            StorageFile.Save(GeneralSettings, "GeneralSettings");
        }

        /// <summary>
        /// The collector is scoped to the active graphical view, so only rooms visible there are
        /// returned.
        /// </summary>
        private IEnumerable<Room> GetRoomsOnView() => 
            new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document,
                    ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView.Id)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Rooms)
                .OfType<Room>();
        
        private IEnumerable<Room> PickRooms()
        {
            var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            var doc = uiDoc.Document;

            // PickObjects limits picks through RoomSelectionFilter and throws
            // OperationCanceledException when the user cancels, which CreateFloorsCommand catches.
            var rooms = uiDoc.Selection.PickObjects(ObjectType.Element, new RoomSelectionFilter())
                .Select(doc.GetElement)
                .OfType<Room>();
            return rooms;
        }

        private void ConfigurationsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Save();
            OnPropertyChanged(nameof(IsContainsAnyCheckedAndValidConfiguration));
        }
    }
}
