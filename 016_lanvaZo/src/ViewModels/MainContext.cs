/*
 * View model behind the main window. It loads the saved user settings and element filter, and on
 * Initialize it fills the template, sheet, elevation type and section type lists. It lets the user
 * pick rooms, walls or columns from the current document, a linked document or the active view,
 * and turns those picks into wrappers. For each wrapper it builds one task and passes the tasks to
 * the view creation service. The window is hidden while the user works in Revit and shown again
 * modally afterwards. Settings are saved when the window closes, and the filter is saved when a
 * creation run ends by closing the window.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using CSharpFunctionalExtensions;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using lanvaZo.Abstractions;
using lanvaZo.Enums;
using lanvaZo.Helpers;
using lanvaZo.Models;
using lanvaZo.Services;
using lanvaZo.Views;
using lanvaZo.Wrappers;
using RoomWrapper = lanvaZo.Wrappers.RoomWrapper;
using WallWrapper = lanvaZo.Wrappers.WallWrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace lanvaZo.ViewModels
{
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// Used for picking elements, for reading the template, sheet and family type lists, and
        /// for setting dependent floors on wrappers before views are created.
        /// </summary>
        private readonly ElementSelectionService _getElementSelectionService;
        private readonly CreateElementService _createElementService;
        private readonly UserSettingsService _userSettingsService;
        private readonly MainWindow _window;

        /// <summary>
        /// Current picks as wrappers. A successful selection replaces the list and a change of
        /// element kind empties it. CreateViewsCommand stays disabled while it is empty.
        /// </summary>
        private List<Wrapper> _selectedElements = new List<Wrapper>();
        private string _selectedElementsInfo = string.Empty;

        /// <summary>
        /// The leading entry, named by the common "no" item and carrying an invalid id, is always
        /// present. Initialize appends the document's templates after it, so an empty saved name
        /// selects this entry.
        /// </summary>
        public ObservableCollection<RevitElementModel> SectionTemplates { get; } =
            new ObservableCollection<RevitElementModel>
            {
                new RevitElementModel
                {
                    Name = ModPlusAPI.Language.GetCommonItem("no"),
                    Id = ElementId.InvalidElementId
                }
            };

        /// <summary>
        /// Two fixed entries with invalid ids come first; only the second has CreateSheet set.
        /// Initialize appends the document's sheets after them.
        /// </summary>
        public ObservableCollection<RevitElementModel> Sheets { get; } =
            new ObservableCollection<RevitElementModel>
            {
                new RevitElementModel
                {
                    Name = ModPlusAPI.Language.GetCommonItem("no"),
                    Id = ElementId.InvalidElementId
                },
                new RevitElementModel
                {
                    Name = ModPlusAPI.Language.GetItem("v20"),
                    Id = ElementId.InvalidElementId,
                    CreateSheet = true
                }
            };

        /// <summary>
        /// Starts empty and is filled only by Initialize. If the service returns nothing and no
        /// name is saved, the matching setting is given null.
        /// </summary>
        public ObservableCollection<RevitElementModel> ElevationFamilyTypes { get; } = new ObservableCollection<RevitElementModel>();

        public ObservableCollection<RevitElementModel> SectionFamilyTypes { get; } = new ObservableCollection<RevitElementModel>();

        /// <summary>
        /// Settings are read under the "lanvaZo" key and the filter under "Filter". The window
        /// reference is kept so that selection can hide the window and show it again.
        /// </summary>
        public MainContext(UIDocument uiDocument, MainWindow window)
        {
            _getElementSelectionService = new ElementSelectionService(uiDocument);
            _createElementService = new CreateElementService(uiDocument);
            _userSettingsService = new UserSettingsService("lanvaZo");

            UserSettings = _userSettingsService.Get<UserSettings>();
            UserSettings.PropertyChanged += UserSettingsOnPropertyChanged;
            _window = window;

            Filter = _userSettingsService.Get<ElementApplyFilter>("Filter");
            // The source categories are replaced on every construction, whatever the saved filter
            // held, so the active-view pick is limited to rooms, walls and both column categories.
            Filter.SourceCategoriesOverride = new List<BuiltInCategory>
            {
                BuiltInCategory.OST_Rooms,
                BuiltInCategory.OST_Walls,
                BuiltInCategory.OST_Columns,
                BuiltInCategory.OST_StructuralColumns
            };
        }

        public UserSettings UserSettings { get; set; }
        public ElementApplyFilter Filter { get; set; }

        public string SelectedElementsInfo
        {
            get => _selectedElementsInfo;
            set
            {
                _selectedElementsInfo = value;
                OnPropertyChanged(nameof(SelectedElementsInfo));
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand. The SelectionOptions parameter decides which
        /// document or view the pick comes from.
        /// </summary>
        public ICommand SelectionCommand
        {
            get => new RelayCommand<SelectionOptions>(SelectElement);
        }

        public ICommand CreateViewsCommand
        {
            // Creation needs at least one picked element and valid template and sheet models. A
            // saved name that InitModels cannot find gets a model with IsValid false, which keeps
            // this command disabled until the user chooses another entry.
            get => new RelayCommand<IHideable>(
                CreateViews, 
                _ => _selectedElements.Any()
                     && UserSettings.TemplateModel.IsValid
                     && UserSettings.SheetModel.IsValid);
        }

        public ICommand InitializeCommand
        {
            get => new RelayCommand(Initialize);
        }

        public ICommand OnClosedCommand
        {
            // SafeExecute wraps the save so that a failure while writing settings does not escape
            // the Closed handler.
            get => new RelayCommand(() => SafeExecute.Execute(() => _userSettingsService.Set(UserSettings)));
        }

        /// <summary>
        /// Hides the window, runs a Revit pick with a filter that matches the chosen element kind,
        /// converts the picked elements to wrappers and reopens the window modally.
        /// </summary>
        private void SelectElement(SelectionOptions selectionOptions)
        {
            _window.Hide();

            IFilter targetFilter;

            // IsRoom is tested before IsColumn, and walls are the fallback when neither flag is
            // set.
            switch (UserSettings)
            {
                case UserSettings us when us.IsRoom:
                    targetFilter = new SelectionRoomFilter();
                    break;
                case UserSettings us when us.IsColumn:
                    targetFilter = new SelectionColumnFilter();
                    break;
                default:
                    targetFilter = new SelectionWallFilter();
                    break;
            }

            Result<List<Tuple<Element, Autodesk.Revit.DB.RevitLinkInstance>>> selectResult;

            switch (selectionOptions)
            {
                case SelectionOptions.CurDocument:
                    selectResult = _getElementSelectionService
                        .SelectElements(targetFilter);
                    break;
                case SelectionOptions.LinkDocument:
                    selectResult = _getElementSelectionService
                        .SelectLinkedElement(targetFilter);
                    break;
                // The active-view option uses the saved element filter instead of the kind filter
                // chosen above.
                case SelectionOptions.ActiveViewCurDoc:
                    selectResult = _getElementSelectionService
                        .GetRoomsFromActiveView(Filter);
                    break;
                default:
                    selectResult = default;
                    break;
            }

            // Tap runs only when the pick and the wrapper conversion both succeed, and only then
            // is the selection replaced. On failure TapError shows the message and the previous
            // selection is kept.
            selectResult
                .Bind(GetWrapper)
                .Tap(res =>
                {
                    _selectedElements.Clear();
                    _selectedElements = res;
                    UpdateSelectedElementsInfo();
                })
                .TapError(MessageBox.Show);

            // The window is shown modally again whether or not the pick succeeded.
            ModPlus.ShowModal(_window);
        }

        /// <summary>
        /// Hides the window, turns each selected wrapper into a TaskData and hands all of them to
        /// the creation service. The finally block then either reopens the window with an error
        /// list or closes it.
        /// </summary>
        private void CreateViews(IHideable win)
        {
            win.Hide();
            ResultService resultService = new ResultService();

            Wrapper previous = null;
            try
            {
                List<TaskData> tasksData = new List<TaskData>();
                // For example, three picked rooms give true, so every task is told that it belongs
                // to a multiple selection.
                bool isMultipleSelection = _selectedElements.Count > 1;
                foreach (var wrapper in _selectedElements)
                {
                    // When a wrapper matches none of the three cases below, current keeps the
                    // previous iteration's value, which is null for the first element.
                    Wrapper current = previous;
                    switch (wrapper)
                    {
                        case RoomWrapper roomWrapper: current = roomWrapper; break;
                        case WallWrapper wallWrapper: current = wallWrapper; break;
                        case ColumnWrapper columnWrapper: current = columnWrapper; break;
                    }

                    previous = current;
                    // Floors are resolved for one wrapper at a time, before its task is added.
                    _getElementSelectionService.SetDependentFloors(new List<Wrapper>(1) { current });
                    tasksData.Add(new TaskData
                    {
                        Wrapper = current,
                        UserSettings = UserSettings,
                        IsMultipleSelection = isMultipleSelection
                    });
                }

                _createElementService.CreateViews(tasksData, resultService);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                /* ignore */
            }
            catch (Exception exception)
            {
                // Other exceptions are shown in a box. The finally block still runs and decides
                // whether to reopen the window or close it.
                ExceptionBox.Show(exception);
            }
            finally
            {
                // The result list is shown and the window reopened only when errors were recorded
                // and the window is a ModPlusWindow; in any other case the window is closed.
                if (resultService.Count(ResultItemType.Error) > 0 && win is ModPlusWindow mpw)
                {
                    resultService.Show(mpw, null, "; ");
                    ModPlus.ShowModal(mpw);
                }
                else
                {
                    win.Close();
                    // The filter is saved only on this closing branch, while UserSettings are
                    // saved by OnClosedCommand.
                    _userSettingsService.Set(Filter, "Filter");

                    if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
                        ReclameBox.Show();
                }
            }
        }

        /// <summary>
        /// Fills the four lists in turn and links each one to its model on UserSettings through the
        /// name saved for it.
        /// </summary>
        private void Initialize()
        {
            InitModels(
                _getElementSelectionService.GetTemplateModels,
                SectionTemplates,
                UserSettings.TemplateName,
                model => UserSettings.TemplateModel = model);

            InitModels(
                _getElementSelectionService.GetSheetModels,
                Sheets,
                UserSettings.SheetName,
                model => UserSettings.SheetModel = model);

            InitModels(
                _getElementSelectionService.GetElevationFamilyTypes,
                ElevationFamilyTypes,
                UserSettings.ElevationFamilyTypeName,
                model => UserSettings.ElevationFamilyTypeModel = model);

            InitModels(
                _getElementSelectionService.GetSectionFamilyTypes,
                SectionFamilyTypes,
                UserSettings.SectionFamilyTypeName,
                model => UserSettings.SectionFamilyTypeModel = model);
        }

        /// <summary>
        /// Appends the models returned by getModels to the list and then chooses the setting. An
        /// empty name picks the first list item. A name that matches an item picks that item. An
        /// unmatched name, for example a saved sheet "A1" that no longer exists, adds a placeholder
        /// named "A1" with IsValid false and picks it. If getModels fails, nothing is added or set.
        /// </summary>
        private void InitModels<TColl>(
            Func<Result<TColl>> getModels,
            IList<RevitElementModel> targetCollection,
            string? name,
            Action<RevitElementModel> setUserSetting)
            where TColl : IEnumerable<RevitElementModel>
        {
            getModels()
                .Tap(res =>
                {
                    foreach (var revitElementModel in res)
                    {
                        targetCollection.Add(revitElementModel);
                    }

                    if (string.IsNullOrEmpty(name))
                    {
                        setUserSetting(targetCollection.FirstOrDefault());
                    }
                    else
                    {
                        var found = targetCollection.FirstOrDefault(i => i.Name == name);
                        if (found != null)
                            setUserSetting(found);
                        else
                        {
                            RevitElementModel revitElementModel = new RevitElementModel
                            {
                                Name = name!,
                                IsValid = false
                            };

                            targetCollection.Add(revitElementModel);
                            setUserSetting(revitElementModel);
                        }
                    }
                });
        }

        /// <summary>
        /// Wraps each picked element together with its link instance. The first element that is not
        /// a spatial element, a wall or a column family instance fails the whole conversion with
        /// the "e10" message and discards every wrapper built so far.
        /// </summary>
        private Result<List<Wrapper>> GetWrapper(List<Tuple<Element, Autodesk.Revit.DB.RevitLinkInstance>> datas)
        {
            List<Wrapper> res = new List<Wrapper>();
            foreach (var tuple in datas)
            {
                switch (tuple.Item1)
                {
                    case Autodesk.Revit.DB.SpatialElement spatialElement:
                        res.Add(WrapperFactory.CreateWrapper(spatialElement, tuple.Item2));
                        break;
                    case Autodesk.Revit.DB.Wall wall:
                        res.Add(WrapperFactory.CreateWrapper(wall, tuple.Item2));
                        break;
                    case Autodesk.Revit.DB.FamilyInstance fi when fi.Is(Autodesk.Revit.DB.BuiltInCategory.OST_Columns)
                                                               || fi.Is(Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns):
                        res.Add(WrapperFactory.CreateWrapper(fi, tuple.Item2));
                        break;
                    default:
                        return CSharpFunctionalExtensions.Result.Failure<List<Wrapper>>(ModPlusAPI.Language.GetItem("e10"));
                }
            }

            return CSharpFunctionalExtensions.Result.Success(res);
        }

        /// <summary>
        /// Builds the label from the localized caption for the current element kind and the pick
        /// count. For example, three rooms give the "roomSelected" text followed by " 3".
        /// </summary>
        private void UpdateSelectedElementsInfo()
        {
            if (!_selectedElements.Any())
                SelectedElementsInfo = string.Empty;
            else
            {
                var selCount = _selectedElements.Count;

                SelectedElementsInfo = UserSettings switch
                {
                    UserSettings us when us.IsRoom => $"{ModPlusAPI.Language.GetItem("roomSelected")} {selCount}",
                    UserSettings us when us.IsWall => $"{ModPlusAPI.Language.GetItem("wallSelected")} {selCount}",
                    UserSettings us when us.IsColumn => $"{ModPlusAPI.Language.GetItem("columnSelected")} {selCount}",
                    _ => string.Empty
                };
            }
        }

        private void UserSettingsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of any element kind flag clears the selection.
            if (e.PropertyName == nameof(UserSettings.IsRoom)
                || e.PropertyName == nameof(UserSettings.IsWall)
                || e.PropertyName == nameof(UserSettings.IsColumn))
            {
                // Refreshing the label keeps it in step with the emptied list, and the empty list
                // also disables CreateViewsCommand.
                _selectedElements.Clear();
                UpdateSelectedElementsInfo();
            }
        }
    }
}
