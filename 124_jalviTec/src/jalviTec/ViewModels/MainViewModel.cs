/*
 * Drives the window for picking Revit walls and setting up their reinforcement. The user picks
 * walls by rectangle or one by one, brings them in from a pre-selection, or repeats the ids saved
 * on the view. Each wall becomes an AdvancedWall that carries the stored default wall
 * reinforcement data, and analysis is switched on once at least one wall is present. Group
 * commands build wall, intersection and opening groups whose Selected flags can be set all at
 * once, and each group's data can be saved to a file, loaded from one, or stored as the default.
 * On closing, the ids of the still-valid selected walls are written as comma-separated text on the
 * active view, and the constructor reads that text back; the constructor also decides which
 * licence message the window shows.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Selection;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Reinforcement.Common.Services;
using jalviTec.Application;
using jalviTec.Models;
using jalviTec.Models.ReinforcementAdvancedData;
using jalviTec.Revit;
using jalviTec.Views;
using RenbeRia;
using Reinforcement.Common.Utils;
using RenbeRia.Utils;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;

namespace jalviTec.ViewModels {
    /// <summary>
    /// Представление данных окна подбора арматурных стержней
    /// </summary>
    public partial class MainViewModel : BaseViewModel {
        #region Fields

        /// <summary>
        /// Window this model drives. It is hidden while the user picks walls in the model and is
        /// passed as the owner of file and message dialogs.
        /// </summary>
        private readonly MainWindow _parentWindow;
        /// <summary>
        /// Filled once in the constructor from the text stored on the active view, and only read
        /// afterwards by GetPreviousSelectedWalls when the user asks to reselect.
        /// </summary>
        private readonly List<long> _previousSelectedWallIds;
        /// <summary>
        /// Backing fields for the enable flags. ProcessWallsSelection switches analysis and
        /// reinforcement creation off before it loads a new selection, and switches analysis back
        /// on only when it found walls.
        /// </summary>
        private bool _isEnableAnalysis;
        private bool _isEnableReinforcementCreation;
        private bool _isEnablePlateJointsSetup;
        /// <summary>
        /// Set to null whenever a new selection replaces the walls, so intersections found for the
        /// previous walls are dropped.
        /// </summary>
        private ObservableCollection<WallsIntersection> _wallsIntersections;
        private List<AdvancedWall> _unprocessedAdvancedWalls;

        // Группы и плиты, выбранные для создания арматуры
        private List<GroupOfAdvancedWalls> _selectedWallGroups;
        private List<IntersectionsGroup> _selectedIntersectionGroups;
        private List<GroupOfWallOpenings> _selectedOpeningGroups;
        private List<AdvancedPlate> _selectedAdvancedPlates;

        #region Subelement type constants

        /// <summary>
        /// String keys for reinforcement subelement kinds. ReinType and SourceId hold text that
        /// differs from their identifiers; every other constant spells its own name.
        /// </summary>
        private const string ReinType = "ModPlus_ReinforcementType";
        private const string SourceId = "SourceElementId";
        private const string BackgroundVertical = "BackgroundVertical";
        private const string BackgroundVerticalAdditionalOnEnd = "BackgroundVerticalAdditionalOnEnd";
        private const string BackgroundVerticalAdditionalNearIntersections = "BackgroundVerticalAdditionalNearIntersections";
        private const string BackgroundVerticalLShapedBendJoints = "BackgroundVerticalLShapedBendJoints";
        private const string BackgroundVerticalSingleUShapedJoints = "BackgroundVerticalSingleUShapedJoints";
        private const string BackgroundHorizontal = "BackgroundHorizontal";
        private const string HorizontalTiedStirrups = "HorizontalTiedStirrups";
        private const string HorizontalUShaped = "HorizontalUShaped";
        private const string BackgroundUshapedOnEnds = "BackgroundUshapedOnEnds";
        private const string BackgroundStirrups = "BackgroundStirrups";
        private const string BackgroundTopEndUshaped = "BackgroundTopEndUshaped";
        private const string BackgroundBottomEndUshaped = "BackgroundBottomEndUshaped";
        private const string IntersectionDetail = "IntersectionDetail";
        private const string OpeningTopHorizontal = "OpeningTopHorizontal";
        private const string OpeningTopTiedStirrups = "OpeningTopTiedStirrups";
        private const string OpeningBottomTiedStirrups = "OpeningBottomTiedStirrups";
        private const string OpeningVerticalTiedStirrups = "OpeningVerticalTiedStirrups";
        private const string OpeningBottomHorizontal = "OpeningBottomHorizontal";
        private const string OpeningVertical = "OpeningVertical";
        private const string OpeningVerticalUshaped = "OpeningVerticalUshaped";
        private const string OpeningHorizontalTopUShaped = "OpeningHorizontalTopUShaped";
        private const string OpeningHorizontalBottomUShaped = "OpeningHorizontalBottomUShaped";
        private const string OpeningTopDiagonal = "OpeningTopDiagonal";
        private const string OpeningBottomDiagonal = "OpeningBottomDiagonal";
        private const string PlateJoints = "PlateJoints";
        private const string PlateJointsOuter = "PlateJointsOuter";
        private const string PlateJointsMiddle = "PlateJointsMiddle";
        #endregion
        #endregion


        #region Properties

        private ModPlusAPI.Services.ResultService _resultService;
        #endregion

        #region Commands

        /// <summary>
        /// Закрытие окна без создания арматуры
        /// </summary>
        public ICommand OnClosedCommand
        {
            get
            {
                // The body runs through RenbeRiaEvent because the window is modeless and
                // Revit only permits model changes from an API context, not from a WPF button
                // handler.
                return new RelayCommand(() => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                {
                    // With no open document there is nothing to remember, so closing does nothing
                    // further.
                    var doc = ModPlus.UiApplication.ActiveUIDocument?.Document;
                    if (doc == null)
                        return;

                    // Runs before the checks below, so it happens on every close that has an open
                    // document, even when no wall ids get saved.
                    Command.RemoveModelLines();

                    var ids = ElementUtils.GetValidElementIds(doc, SelectedAdvancedWalls);

                    // When no selected wall is still valid, view stays null and the method returns
                    // before the transaction. The text saved by an earlier session is then kept
                    // rather than overwritten with an empty list.
                    View view = null;
                    if (ids.Any())
                        view = ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
                    if (view is null)
                        return;

                    // Writing the view parameter changes the model, so it needs its own
                    // transaction. Ids 101 and 205 become the text "101,205", which
                    // GetPreviousSelectedWallIds later splits back into the two numbers.
                    using (var t = new Transaction(doc, Language.GetItem("srd")))
                    {
                        t.Start();
                        view.SetExtParameter("PreviousSelectedWalls", string.Join(",", ids));
                        t.Commit();
                    }
                })));
            }
        }

        /// <summary>
        /// Выбор пользователем стен
        /// </summary>
        public ICommand SelectWallsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The window is hidden so the user can pick in the model view, and shown again
                    // afterwards. ProcessWallsSelection catches every exception, including a
                    // cancelled pick, so Show is always reached.
                    _parentWindow.Hide();
                    ProcessWallsSelection(SelectWallsInternal);
                    _parentWindow.Show();
                });
            }
        }

        /// <summary>
        /// Repeats the selection stored by the previous session and goes through the same path as a
        /// manual pick.
        /// </summary>
        public ICommand ReSelectWallsCommand =>new RelayCommand(ReSelectWalls);

        /// <summary>
        /// Создание полей с предложениями по армированию
        /// </summary>
        public ICommand AnalysisCommand { get;set; }

        public ICommand FindAllGroupsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Rebuilds all three kinds of groups in sequence: walls, then intersections,
                    // then openings. This is the same work the three separate Find commands do one
                    // at a time.
                    GroupWalls();
                    GroupIntersections();
                    GroupOpenings();
                });
            }
        }

        /// <summary>
        /// Assigned in the constructor from the matching Group* methods.
        /// </summary>
        public ICommand FindGroupsForWallsCommand { get; set; }
        public ICommand FindGroupsForIntersectionsCommand { get; set; }
        public ICommand FindGroupsForOpeningsCommand { get; set; }

        /// <summary>
        /// Bound in the constructor to CopyWallsReinforcementDataToSelectedGroup; the opening and
        /// plate copy commands are set up the same way.
        /// </summary>
        public ICommand CopyWallsReinforcementDataToSelectedGroupCommand { get; set; }

        public ICommand CheckAllGroupsOfWallsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Marks every wall group; the uncheck command below clears the same flag on
                    // all of them.
                    foreach (var group in GroupsOfAdvancedWalls)
                    {
                        group.Selected = true;
                    }
                });
            }
        }

        public ICommand UncheckAllGroupsOfWallsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var group in GroupsOfAdvancedWalls)
                    {
                        group.Selected = false;
                    }
                });
            }
        }

        public ICommand SaveWallReinforcementDataToFileCommand
        {
            get
            {
                // Hands the clicked group's data and the owner window to the storage service; the
                // load commands below pair with these save commands, one per data type.
                return new RelayCommand<GroupOfAdvancedWalls>(o =>
                    ReinforcementDataStorageService.Save(o.ReinforcementData, _parentWindow));
            }
        }

        public ICommand LoadWallReinforcementDataFromFileCommand
        {
            get
            {
                return new RelayCommand<GroupOfAdvancedWalls>(o =>
                    ReinforcementDataStorageService.Load<WallReinforcementData>(
                        _parentWindow, data =>
                        {
                            // A null result leaves the group's current values as they are.
                            // Otherwise SetFrom updates the existing data object rather than
                            // assigning a new one, so the group keeps its own instance.
                            if (data != null)
                                o.ReinforcementData.SetFrom(data);
                        }));
            }
        }

        public ICommand CopyIntersectionReinforcementDataToSelectedGroupCommand
        {
            get
            {
                return new RelayCommand<IntersectionsGroup>((intersectionsGroup) => SafeExecute.Execute(() =>
                {
                    // Copies the clicked group's data into every group marked Selected and skips
                    // the rest. If the source is itself selected, it is copied onto itself.
                    // Example: with source A, B selected and C not, only B (and A) receive A's
                    // values.
                    foreach (var group in IntersectionGroups)
                    {
                        if (!group.Selected)
                            continue;
                        group.ReinforcementData.SetFrom(intersectionsGroup.ReinforcementData);
                    }

                    // The returned task is discarded, so nothing waits for the user to dismiss the
                    // confirmation.
                    _ = DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("m23"), string.Empty);
                }));
            }
        }

        public ICommand CheckAllGroupsOfIntersectionsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // These flags are exactly what the intersection copy command above checks when
                    // it chooses its targets.
                    foreach (var group in IntersectionGroups)
                    {
                        group.Selected = true;
                    }
                });
            }
        }

        public ICommand UncheckAllGroupsOfIntersectionsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var group in IntersectionGroups)
                    {
                        group.Selected = false;
                    }
                });
            }
        }

        public ICommand SaveIntersectionReinforcementDataToFileCommand
        {
            get
            {
                return new RelayCommand<IntersectionsGroup>(o =>
                    ReinforcementDataStorageService.Save(o.ReinforcementData, _parentWindow));
            }
        }

        public ICommand LoadIntersectionReinforcementDataFromFileCommand
        {
            get
            {
                return new RelayCommand<IntersectionsGroup>(o =>
                    ReinforcementDataStorageService.Load<WallsIntersectionReinforcementData>(_parentWindow, data =>
                    {
                        // Same null guard as for walls: only a non-null result is copied in
                        // through SetFrom.
                        if (data != null)
                            o.ReinforcementData.SetFrom(data);
                    }));
            }
        }

        public ICommand CopyOpeningReinforcementDataToSelectedGroupCommand { get; set; }

        public ICommand CheckAllGroupsOfOpeningsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var group in GroupsOfWallOpenings)
                    {
                        group.Selected = true;
                    }
                });
            }
        }

        public ICommand UncheckAllGroupsOfOpeningsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var group in GroupsOfWallOpenings)
                    {
                        group.Selected = false;
                    }
                });
            }
        }

        public ICommand SaveOpeningsReinforcementDataToFileCommand
        {
            get
            {
                return new RelayCommand<GroupOfWallOpenings>(o =>
                    ReinforcementDataStorageService.Save(o.ReinforcementData, _parentWindow));
            }
        }

        public ICommand LoadOpeningsReinforcementDataFromFileCommand
        {
            get
            {
                return new RelayCommand<GroupOfWallOpenings>(o =>
                    ReinforcementDataStorageService.Load<WallOpeningReinforcementData>(_parentWindow, data =>
                    {
                        // A null result leaves the opening group untouched.
                        if (data != null)
                            o.ReinforcementData.SetFrom(data);
                    }));
            }
        }

        public ICommand SavePlateReinforcementDataToFileCommand
        {
            get
            {
                return new RelayCommand<AdvancedPlate>(o =>
                    ReinforcementDataStorageService.Save(o.ReinforcementData, _parentWindow));
            }
        }

        public ICommand LoadPlateReinforcementDataFromFileCommand
        {
            get
            {
                return new RelayCommand<AdvancedPlate>(o =>
                    ReinforcementDataStorageService.Load<PlateJointsReinforcementData>(_parentWindow, data =>
                    {
                        if (data != null)
                            o.ReinforcementData.SetFrom(data);
                    }));
            }
        }

        public ICommand SaveWallReinforcementDataAsDefault
        {
            get
            {
                return new RelayCommand<GroupOfAdvancedWalls>(g => SafeExecute.Execute(() =>
                {
                    // Stores this group's data as the default that
                    // LoadDefault<WallReinforcementData> reads, and walls picked later start from
                    // it.
                    ReinforcementDataStorageService.SaveAsDefault(g.ReinforcementData);
                    // Set only after the save returns, so a save that throws leaves the popup
                    // closed and the error goes to SafeExecute.
                    SavedPopupIsOpen = true;
                }));
            }
        }

        public ICommand SaveIntersectionReinforcementDataAsDefault
        {
            get
            {
                return new RelayCommand<IntersectionsGroup>(g => SafeExecute.Execute(() =>
                {
                    ReinforcementDataStorageService.SaveAsDefault(g.ReinforcementData);
                    SavedPopupIsOpen = true;
                }));
            }
        }

        public ICommand SaveWallOpeningReinforcementDataAsDefault
        {
            get
            {
                return new RelayCommand<GroupOfWallOpenings>(g => SafeExecute.Execute(() =>
                {
                    ReinforcementDataStorageService.SaveAsDefault(g.ReinforcementData);
                    SavedPopupIsOpen = true;
                }));
            }
        }

        public ICommand SavePlateJointsReinforcementDataAsDefault
        {
            get
            {
                return new RelayCommand<AdvancedPlate>(plate => SafeExecute.Execute(() =>
                {
                    // Plates follow the same save-then-popup order as the other default commands.
                    ReinforcementDataStorageService.SaveAsDefault(plate.ReinforcementData);
                    SavedPopupIsOpen = true;
                }));
            }
        }
        public ICommand CopyPlateReinforcementToSelectedPlatesCommand { get; set; }
        #endregion

        #region Constructors

        public MainViewModel(MainWindow parentWindow) : base(parentWindow)
        {
            _parentWindow = parentWindow;
            // These commands are created once here and reused. The getter-based commands above
            // build a new RelayCommand each time they are read.
            FindGroupsForWallsCommand = new RelayCommand(GroupWalls);
            FindGroupsForIntersectionsCommand = new RelayCommand(GroupIntersections);
            FindGroupsForOpeningsCommand = new RelayCommand(GroupOpenings);
            AnalysisCommand = new RelayCommand(Analysis);
            ReinforcementCommand = new RelayCommand(Reinforcement);

            CopyWallsReinforcementDataToSelectedGroupCommand = new RelayCommand<GroupOfAdvancedWalls>(CopyWallsReinforcementDataToSelectedGroup);
            CopyOpeningReinforcementDataToSelectedGroupCommand = new RelayCommand<GroupOfWallOpenings>(CopyOpeningReinforcementDataToSelectedGroup);
            CopyPlateReinforcementToSelectedPlatesCommand = new RelayCommand<AdvancedPlate>(CopyPlateReinforcementToSelectedPlates);

            // The collections must exist before any selection, because ProcessWallsSelection and
            // CollectWallsFromPreSelection clear or add to them without null checks.
            SelectedAdvancedWalls = new ObservableCollection<AdvancedWall>();
            SelectedAdvancedPlates = new ObservableCollection<AdvancedPlate>();
            WallParameters = new ObservableCollection<string>();
            OpeningParameters = new ObservableCollection<string>();
            GroupsOfAdvancedWalls = new ObservableCollection<GroupOfAdvancedWalls>();
            IntersectionGroups = new ObservableCollection<IntersectionsGroup>();
            GroupsOfWallOpenings = new ObservableCollection<GroupOfWallOpenings>();

            // ToList runs the lazy reader now, so the ids come from the view that is active when
            // the window opens, not from the view active when the user later reselects.
            _previousSelectedWallIds = GetPreviousSelectedWallIds().ToList();

            // Licence handling: a bought function shows no message; an active trial shows the days
            // left; otherwise the trial message is hidden and the no-licence message is shown.
            if (ModPlusAPI.Registration.IsFunctionBought(ModPlusConnector.Instance))
                return;

            if (ModPlusAPI.Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var trialPeriodDaysLeft))
            {
                TrialPeriodDaysLeft = trialPeriodDaysLeft;
                IsVisibleTrialVersionMessage = true;
                return;
            }

            IsVisibleTrialVersionMessage = false;
            IsVisibleNoLicenseMessage = true;
        }
        #endregion

        /// <summary>
        /// Processes the selection of walls in the currently active Revit document, using a provided selection action.
        /// </summary>
        /// <param name="selectAction">A function that returns a list of selected Revit elements.</param>
        /// <remarks>
        /// This method retrieves a list of selected elements using the provided selection action.
        /// If any elements are selected, the previous state is cleared and the selected walls are stored for further analysis
        /// with the default wall reinforcement data.
        /// </remarks>
        private void ProcessWallsSelection(Func<List<Element>> selectAction)
        {
            try
            {
                // The selection runs before any state is touched, so a cancelled pick (caught
                // below) or an empty result leaves the current walls, groups and flags as they
                // were.
                var selectedElements = selectAction();

                if (!selectedElements.Any())
                    return;

                // From here the old selection is discarded. Buttons are disabled first, then
                // groups, walls, intersections and plates are cleared, and plate joint setup is
                // turned off.
                IsEnableAnalysis = false;
                IsEnableReinforcementCreation = false;

                ClearGroups();
                SelectedAdvancedWalls.Clear();
                _wallsIntersections = null;
                SelectedAdvancedPlates.Clear();
                IsEnablePlateJointsSetup = false;

                // Loaded once and passed to every new wall. Only Wall elements are kept: a pick of
                // 3 elements with 2 walls yields 2 AdvancedWall entries and enables analysis. A
                // pick with no walls leaves everything cleared and analysis off.
                var defaultReinforcementData = ReinforcementDataStorageService.LoadDefault<WallReinforcementData>();
                foreach (Wall wall in selectedElements.OfType<Wall>())
                {
                    SelectedAdvancedWalls.Add(new AdvancedWall(wall, true, this, defaultReinforcementData));
                }

                if (SelectedAdvancedWalls.Any())
                    IsEnableAnalysis = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Other failures are shown to the user, and any state already reset before the
                // failure stays reset.
                exception.ShowInExceptionBox();
            }
        }

        /// <summary>
        /// Selects and returns a list of walls from the active document based on the selection variant.
        /// </summary>
        /// <returns>A list of selected walls.</returns>
        /// <exception cref="OperationCanceledException">Thrown when the selection operation is canceled.</exception>
        private List<Element> SelectWallsInternal()
        {
            var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            var selection = uiDoc.Selection;
            var msg = Language.GetItem("m26");

            // Variant 0 picks by rectangle, which returns elements directly. Any other value picks
            // elements one by one, which returns references that are then resolved to elements
            // through the document.
            if (Settings.Instance.WallsPickVariant == 0)
            {
                // An empty or missing localised prompt falls back to the English text, in both
                // branches.
                return selection.PickElementsByRectangle(
                    new WallsSelectionFilter(), string.IsNullOrEmpty(msg) ? "Select walls" : msg).ToList();
            }

            var uiDocument = ModPlus.UiApplication.ActiveUIDocument.Document;
            return selection.PickObjects(ObjectType.Element, new WallsSelectionFilter(),
                    string.IsNullOrEmpty(msg) ? "Select walls" : msg)
                .Select(uiDocument.GetElement)
                .ToList();
        }

        /// <summary>
        /// Обработка предварительного выбора перед запуском плагина
        /// </summary>
        public void CollectWallsFromPreSelection(List<Wall> walls)
        {
            try
            {
                // Unlike ProcessWallsSelection, this adds to the existing collection without
                // clearing it, and it also fills the wall parameter list before enabling analysis.
                var defaultReinforcementData = ReinforcementDataStorageService.LoadDefault<WallReinforcementData>();

                walls.ForEach(wall =>
                {
                    SelectedAdvancedWalls.Add(new AdvancedWall(wall, true, this, defaultReinforcementData));
                });

                if (SelectedAdvancedWalls.Any())
                {
                    CollectWallParameters();
                    IsEnableAnalysis = true;
                }
            }
            catch (OperationCanceledException)
            {
                // A cancellation leaves analysis disabled, while any walls already added stay in
                // the collection.
                IsEnableAnalysis = false;
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        // Повторный выбор
        private void ReSelectWalls()
        {
            // Reuses ProcessWallsSelection, so if none of the stored ids still resolve to walls,
            // nothing is cleared and the current state stays.
            ProcessWallsSelection(() => GetPreviousSelectedWalls().ToList());
        }

        private IEnumerable<Element> GetPreviousSelectedWalls()
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;

            foreach (var i in _previousSelectedWallIds)
            {
                // Ids whose element no longer exists or is not a Wall are skipped. The sequence is
                // lazy and only runs when ReSelectWalls calls ToList.
                if (doc.GetElement(new ElementId((int)i)) is Wall wall)
                    yield return wall;
            }
        }

        private IEnumerable<long> GetPreviousSelectedWallIds()
        {
            // Reads the same key that closing the window writes; a missing view or empty text
            // yields no ids.
            var view = ModPlus.UiApplication.ActiveUIDocument.Document.ActiveView;
            if (view is null) yield break;
            var saved = view.GetExtParameter("PreviousSelectedWalls");

            if (string.IsNullOrEmpty(saved))
                yield break;

            foreach (var s in saved.Split(','))
            {
                // Pieces that are not whole numbers are skipped, so "101,x,205" yields 101 and
                // 205.
                if (long.TryParse(s, out var i))
                    yield return i;
            }
        }
    }
}
