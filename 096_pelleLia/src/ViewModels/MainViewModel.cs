/*
 * Runs a modeless WPF window that selects Revit floors, analyses them and then creates slab
 * reinforcement on the floors that passed analysis. Selection fills SelectedAdvancedFloors.
 * Analysis copies each floor that initializes successfully into AnalyzedAdvancedFloors, and
 * creation then works on the checked analyzed floors that still exist. Reinforcement places every
 * model change inside one TransactionGroup run through RenbeRiaEvent. It tags each created element
 * through an extended parameter so that a later run can find and delete it, and it collects
 * per-floor errors in a shared ResultService shown at the end. The creation helpers read _doc and
 * _resultService, which Reinforcement sets at its start, so they only work when called from inside
 * that run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using Reinforcement.Common.Models;
using Reinforcement.Common.Services;
using Reinforcement.Common.Utils;
using pelleLia.Application;
using pelleLia.Enums;
using pelleLia.Models;
using pelleLia.Models.ReinforcementAdvancedData;
using pelleLia.Revit;
using pelleLia.Utils;
using pelleLia.Utils.ReinforcementCalculation;
using pelleLia.Views;
using pelleLia.Views.Dialogs;
using RenbeRia;
using ModPlusAPI.Mvvm;
using Reinforcement.Common.Enums;
using Settings = pelleLia.Application.Settings;
namespace pelleLia.ViewModels;

/// <inheritdoc />
public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Owning window, used to hide and show it, report progress and host dialogs; it stays null
    /// only when the parameterless constructor is used.
    /// </summary>
    private readonly MainWindow? _parentWindow;
    /// <summary>
    /// Element ids read once in the constructor from the active view's stored list of previously
    /// processed slabs; when null or empty, the re-select command is disabled.
    /// </summary>
    private readonly List<long>? _previousSelectedSlabIds;
    /// <summary>
    /// Backing field for IsEnableAnalysis; ProcessSlabsSelection sets it after a non-empty
    /// selection, and Analysis clears it after a run.
    /// </summary>
    private bool _isEnableAnalysis;
    /// <summary>
    /// Backing field for IsEnableReinforcementCreation; set after Analysis finishes and cleared by
    /// every new selection.
    /// </summary>
    private bool _isEnableReinforcementCreation;
    private bool _savedPopupIsOpen;
    /// <summary>
    /// Backing field of SelectedFloor; the property setter also pushes the value into the openings
    /// preview.
    /// </summary>
    private AdvancedFloor? _selectedFloor;
    private FloorOpening? _selectedOpening;

    /// <summary>
    /// Name of the extended parameter written on every created area reinforcement and rebar;
    /// RemoveOldReinforcement reads it to decide which hosted elements belong to which category
    /// before deleting them.
    /// </summary>
    private const string ReinType = "ModPlus_ReinforcementType";
    /// <summary>
    /// Tag value for background meshes, used on area reinforcements, individual rebars and edge
    /// filler rods alike.
    /// </summary>
    private const string BackgroundMesh = "BackgroundMesh";
    /// <summary>
    /// Tag value for U-shaped bars on slab ends, in both the longitudinal and the transverse
    /// direction.
    /// </summary>
    private const string UShapedOnSlabEnds = "UShapedOnSlabEnds";
    /// <summary>
    /// The four opening tags (straight, U-shaped, diagonal, tied stirrups) are removed together
    /// whenever framing of holes is enabled, so one switch covers all of them.
    /// </summary>
    private const string FloorOpeningStraight = "FloorOpeningStraight";
    private const string FloorOpeningUShaped = "FloorOpeningUShaped";
    private const string FloorOpeningDiagonal = "FloorOpeningDiagonal";
    private const string FloorOpeningTiedStirrups = "FloorOpeningTiedStirrups";
    /// <summary>
    /// Created fresh at the start of each Reinforcement run and passed to every creation helper for
    /// error reporting; it stays null until the first run, which is why the helpers use it with the
    /// null-forgiving operator.
    /// </summary>
    private ResultService? _resultService;
    /// <summary>
    /// Active document captured at the start of Reinforcement; the private creation and removal
    /// helpers read it instead of querying the application again.
    /// </summary>
    private Document? _doc;
    
    /// <summary>
    /// Starts at 1, the same value ClearProgressBar resets it to, so the bar never has a zero
    /// maximum between runs.
    /// </summary>
    private double _progressMaximum = 1;
    private bool _isEnabled = true;

    /// <summary>
    /// Default constructor
    /// </summary>
    public MainViewModel()
    {
    }

    /// <inheritdoc />
    public MainViewModel(MainWindow parentWindow)
        : this()
    {
        // The window reference is stored first because OpeningsPreviewViewModel and every command
        // that shows a dialog depend on it.
        _parentWindow = parentWindow;
        // Both collections are created here, so the parameterless constructor leaves them null and
        // is only usable where they are never touched.
        SelectedAdvancedFloors = new ObservableCollection<AdvancedFloor>();
        AnalyzedAdvancedFloors = new ObservableCollection<AdvancedFloor>();
        // Both singleton caches are emptied so that lookups made by this window start from the
        // current document; Analysis clears them again before each run.
        RebarTypeService.Instance.ClearCache();
        RebarShapeSearchService.Instance.ClearCache();
        OpeningsPreviewViewModel = new OpeningsPreviewViewModel(parentWindow);
        // Read eagerly with ToList because the iterator queries the active view lazily and the
        // result must reflect the view at the moment the window opens.
        _previousSelectedSlabIds = GetPreviousSelectedWallIds().ToList();
        // Receives the remaining trial days from TestPeriodIsOn through the ref argument; it stays
        // 0 when no trial is running.
        var testDaysLeft = 0;
        // With a bought license neither message is shown; otherwise an active trial shows the day
        // counter and an expired trial shows the no-license message.
        if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
        {
            // Only the trial branch copies the day count into TrialPeriodDaysLeft, so the property
            // keeps 0 in every other case.
            if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, ref testDaysLeft))
            {
                TrialPeriodDaysLeft = testDaysLeft;
                IsVisibleTrialVersionMessage = true;
            }
            else
            {
                // Setting the trial flag to false here is redundant with its default but makes the
                // two messages mutually exclusive in this branch.
                IsVisibleTrialVersionMessage = false;
                IsVisibleNoLicenseMessage = true;
            }
        }
    }

    #region Properties

    /// <summary>
    /// The trial version message is visible
    /// </summary>
    public bool IsVisibleTrialVersionMessage { get; }

    /// <summary>
    /// The no license message is visible
    /// </summary>
    public bool IsVisibleNoLicenseMessage { get; }

    /// <summary>
    /// How many days left of the trial period
    /// </summary>
    public int TrialPeriodDaysLeft { get; }

    /// <summary>
    /// Progress bar maximum
    /// </summary>
    public double ProgressMaximum
    {
        get => _progressMaximum;
        set
        {
            // No equality check here, unlike the boolean properties, so assigning the same maximum
            // still raises PropertyChanged.
            _progressMaximum = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Is main window enabled
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Is enabled re-select slabs command
    /// </summary>
    public bool IsEnabledReselectSlabs =>
        _previousSelectedSlabIds != null && _previousSelectedSlabIds.Any();

    /// <summary>
    /// Is enable analysis
    /// </summary>
    public bool IsEnableAnalysis
    {
        get => _isEnableAnalysis;
        set
        {
            // Guard raises PropertyChanged only on a real change, so repeated enabling from
            // Analysis and selection does not retrigger bindings.
            if (value == _isEnableAnalysis)
                return;
            _isEnableAnalysis = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Is enable reinforcement creation
    /// </summary>
    public bool IsEnableReinforcementCreation
    {
        get => _isEnableReinforcementCreation;
        set
        {
            if (value == _isEnableReinforcementCreation)
                return;
            _isEnableReinforcementCreation = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Preview
    /// </summary>
    public OpeningsPreviewViewModel OpeningsPreviewViewModel { get; }
    
    /// <summary>
    /// Saved popup
    /// </summary>
    public bool SavedPopupIsOpen
    {
        get => _savedPopupIsOpen;
        set
        {
            // Set to true by both save-as-default commands; closing the popup presumably resets it
            // through the binding, since no code here sets it back to false.
            if (_savedPopupIsOpen == value)
                return;
            _savedPopupIsOpen = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Selected slabs
    /// </summary>
    public ObservableCollection<AdvancedFloor> SelectedAdvancedFloors { get; }
    
    /// <summary>
    /// Selected slabs
    /// </summary>
    public ObservableCollection<AdvancedFloor> AnalyzedAdvancedFloors { get; }

    /// <summary>
    /// Selected slab
    /// </summary>
    public AdvancedFloor? SelectedFloor
    {
        get => _selectedFloor;
        set
        {
            // Reference comparison; selecting the same floor again skips both the notification and
            // the preview rebuild.
            if (_selectedFloor == value)
                return;
            // The field is updated before OnPropertyChanged and before the preview call, so
            // anything reacting to either already sees the new floor.
            _selectedFloor = value;
            OnPropertyChanged();
            // preview
            OpeningsPreviewViewModel.SetFloorPreview(value);
        }
    }

    /// <summary>
    /// Выбранный проем
    /// </summary>
    public FloorOpening? SelectedOpening
    {
        get => _selectedOpening;
        set
        {
            // Same pattern as SelectedFloor: only a different opening instance triggers
            // notification and a preview update through SetFloorOpeningPreview.
            if (_selectedOpening == value)
                return;
            _selectedOpening = value;
            OnPropertyChanged();
            // preview
            OpeningsPreviewViewModel.SetFloorOpeningPreview(value);
        }
    }
    #endregion

    #region Commands

    /// <summary>
    /// On closed command
    /// </summary>
    public ICommand OnClosedCommand => new RelayCommand(() =>
    {
        // The document write is wrapped in RenbeRiaEvent.Run and SafeExecute, like Reinforcement,
        // rather than touching the model directly from the close handler.
        RenbeRiaEvent.Run(() =>
        {
            SafeExecute.Execute(() =>
            {
                // The document is read at close time, not from _doc, so this also works when
                // Reinforcement never ran.
                var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
                if (doc == null)
                    return;
                // Only ids of selected floors that are still valid in the document are stored, so
                // deleted floors drop out before they are saved.
                var ids = ElementUtils.GetValidElementIds(doc, SelectedAdvancedFloors);
                View? activeView;
                // The assignment inside the condition happens only when there are ids; with no ids
                // or no active graphical view nothing is written and the previously stored list
                // stays on the view.
                if (ids.Any() &&
                    (activeView = ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView) != null)
                {
                    // A short transaction is needed because writing the extended parameter
                    // modifies the view element.
                    using (var t = new Transaction(doc, Language.GetItem("srd")))
                    {
                        t.Start();
                        // Ids are stored comma-separated, for example ids 101 and 205 become
                        // "101,205"; GetPreviousSelectedWallIds splits the same key when the next
                        // window opens.
                        activeView.SetExtParameter("PreviousSelectedSlabs", string.Join(",", ids));
                        t.Commit();
                    }
                }
            });
        });
    });

    /// <summary>
    /// Pick slabs
    /// </summary>
    public ICommand PickSlabsCommand => new RelayCommand(() =>
    {
        // The window is hidden so the user can click in the model, and then shown again modeless.
        _parentWindow?.Hide();
        // If the pick is cancelled, ProcessSlabsSelection swallows the cancellation exception, so
        // the next line still runs and the window reappears.
        ProcessSlabsSelection(ElementCollectorUtils.PickSlab);
        ModPlus.ShowModeless(_parentWindow!);
    });

    /// <summary>
    /// Select all slabs in view
    /// </summary>
    public ICommand SelectAllSlabsInViewCommand => new RelayCommand(() =>
        ProcessSlabsSelection(ElementCollectorUtils.GetAllSlabsInView));

    /// <summary>
    /// Select all walld in model
    /// </summary>
    public ICommand SelectAllSlabsInModelCommand => new RelayCommand(() =>
        ProcessSlabsSelection(ElementCollectorUtils.GetAllSlabsInModel));

    /// <summary>
    /// Re-select slabs
    /// </summary>
    public ICommand ReSelectSlabsCommand => new RelayCommand(ReSelectSlabs);
    
    /// <summary>
    /// Analysis
    /// </summary>
    public ICommand AnalysisCommand => new RelayCommand(Analysis);

    /// <summary>
    /// Копирование настроек армрования в выбранные плиты
    /// </summary>
    public ICommand CopySlabReinforcementSettingsToSelectedSlabs =>
        new RelayCommand<AdvancedFloor?>(async (floor) =>
        {
            // Copies the passed floor's settings into every other checked analyzed floor; the
            // source floor itself is skipped by reference, and unchecked floors keep their own
            // settings.
            foreach (var advancedFloor in AnalyzedAdvancedFloors)
            {
                if (!advancedFloor.Selected || advancedFloor == floor)
                    continue;
                // The command parameter is assumed to be non-null; SetFrom copies values into the
                // existing data object rather than replacing it, so bindings on the target floors
                // keep working.
                advancedFloor.ReinforcementData.SetFrom(floor!.ReinforcementData);
            }
            
            // The confirmation message is shown even when no other floor was checked and nothing
            // was copied.
            await DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("m23"), string.Empty);
        });

    /// <summary>
    /// Сохранить настройки армрования плиты в файл
    /// </summary>
    public ICommand SaveSlabReinforcementDataToFile =>
        new RelayCommand<AdvancedFloor?>((floor) =>
        {
            // The save dialog and file format are handled entirely by
            // ReinforcementDataStorageService; this command only passes the floor's data and the
            // owning window.
            ReinforcementDataStorageService.Save(floor!.ReinforcementData, _parentWindow);
        });

    /// <summary>
    /// Загрузить настройки армрования плиты из файла
    /// </summary>
    public ICommand LoadSlabReinforcementDataFromFile =>
        new RelayCommand<AdvancedFloor?>((floor) =>
        {
            // Loading is callback-based; the callback receives null when nothing was loaded, and
            // in that case the floor's current settings stay unchanged.
            ReinforcementDataStorageService.Load<SlabReinforcementData>(_parentWindow, (data) =>
            {
                if (data != null)
                    floor!.ReinforcementData.SetFrom(data);
            });
        });

    /// <summary>
    /// Копирование настроек армрования проема в выбранные
    /// </summary>
    public ICommand CopyOpeningReinforcementSettingsToSelectedOpenings =>
        new RelayCommand<FloorOpening?>(async (_) =>
        {
            // d and customDialog refer to the same dialog instance; the variable captured by the
            // callback below is the one used to hide it.
            CustomDialog d = new CustomDialog(_parentWindow) { Title = Language.GetItem("t37") };
            var customDialog = d;
            // The variant view model calls this callback with the user's choice; the dialog is
            // hidden first, then the copy runs.
            var viewModel = new CopyOpeningReinforcementDataVariantViewModel(async (model) =>
            {
                try
                {
                    // Hiding before copying means the confirmation message below is not stacked on
                    // top of the choice dialog.
                    await DialogManager.HideMetroDialogAsync(_parentWindow, customDialog);
                    // The first branch copies only into checked openings of SelectedFloor; the
                    // second branch copies into checked openings of every checked analyzed floor
                    // that has an opening list.
                    if (model.ToAllOpeningsInCurrentSlab)
                    {
                        foreach (FloorOpening floorOpening in SelectedFloor!.Openings)
                        {
                            if (!floorOpening.Selected || floorOpening == SelectedOpening)
                                continue;
                            floorOpening.ReinforcementData.SetFrom(SelectedOpening!.ReinforcementData);
                        }
                    }
                    else
                    {
                        // Floors whose Openings is null are filtered out so the inner loop never
                        // enumerates a null list.
                        foreach (AdvancedFloor advancedFloor in AnalyzedAdvancedFloors
                                     .Where(f => f.Selected && f.Openings != null))
                        {
                            foreach (FloorOpening floorOpening in advancedFloor.Openings)
                            {
                                if (!floorOpening.Selected || floorOpening == SelectedOpening)
                                    continue;
                                floorOpening.ReinforcementData.SetFrom(SelectedOpening!.ReinforcementData);
                            }
                        }
                    }
                    // One confirmation is shown for the whole copy, regardless of how many
                    // openings received settings.
                    await DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("m23"), string.Empty);
                }
                catch (Exception exception)
                {
                    // Exceptions thrown inside the asynchronous callback are caught here and shown
                    // in ExceptionBox instead of escaping the dialog.
                    ExceptionBox.Show(exception);
                }
            });
            // The content is created after the view model so the callback above can already
            // capture customDialog before it is shown.
            customDialog.Content = new CopyOpeningReinforcementDataVariantControl(){DataContext = viewModel};
            await DialogManager.ShowMetroDialogAsync(_parentWindow, customDialog);
        });
    
    /// <summary>
    /// Сохранить настройки проема в файл
    /// </summary>
    public ICommand SaveOpeningReinforcementDataToFile =>
        new RelayCommand<FloorOpening?>((opening) =>
        {
            // Same storage service as for slabs, but with the opening's reinforcement data.
            ReinforcementDataStorageService.Save(opening!.ReinforcementData, _parentWindow);
        });

    /// <summary>
    /// Загрузить настройки проема из файла
    /// </summary>
    public ICommand LoadOpeningReinforcementDataFromFile =>
        new RelayCommand<FloorOpening?>((opening) =>
        {
            // The type argument selects the opening data type; a null result leaves the opening
            // unchanged.
            ReinforcementDataStorageService.Load<FloorOpeningReinforcementData>(_parentWindow, (data) =>
            {
                if (data != null)
                    opening!.ReinforcementData.SetFrom(data);
            });
        });

    /// <summary>
    /// Сохранить настройки армирования плиты по умолчанию
    /// </summary>
    public ICommand SaveSlabReinforcementAsDefault => new RelayCommand<SlabReinforcementData?>(
        (rd) => SafeExecute.Execute(() =>
        {
            // Stores the given slab data as the default; Analysis later loads it with LoadDefault
            // and passes it to each floor's initialization.
            ReinforcementDataStorageService.SaveAsDefault(rd);
            // The popup flag is set only after SaveAsDefault returns, so a failing save does not
            // report success.
            SavedPopupIsOpen = true;
        }));

    /// <summary>
    /// Сохранить настройки армирования проема по умолчанию
    /// </summary>
    public ICommand SaveOpeningReinforcementAsDefault => new RelayCommand<FloorOpeningReinforcementData?>(
        (rd) => SafeExecute.Execute(() =>
        {
            // Same flow for opening data; how openings later pick up this default is decided by
            // the storage service, not here.
            ReinforcementDataStorageService.SaveAsDefault(rd);
            SavedPopupIsOpen = true;
        }));
    
    /// <summary>
    /// Выбрать все проемы в плите
    /// </summary>
    public ICommand CheckAllOpeningsInSlabCommand => new RelayCommand(() =>
    {
        // Checks only openings valid for reinforcement creation; invalid openings keep whatever
        // state they had.
        try
        {
            // The command's CanExecute requires SelectedFloor to be set; a null Openings list
            // still throws and ends up in the catch below.
            foreach (FloorOpening floorOpening in SelectedFloor!
                         .Openings.Where(o => o.IsValidForCreateReinforcement))
            {
                floorOpening.Selected = true;
            }

        }
        catch (Exception exception)
        {
            ExceptionBox.Show(exception);
        }
    }, _ => SelectedFloor is not null);

    /// <summary>
    /// Убрать выбор со всех проемов в плите
    /// </summary>
    public ICommand UncheckAllOpeningsInSlabCommand => new RelayCommand(() =>
    {
        // Mirror of the check-all command: it unchecks only openings that are valid for creation,
        // leaving the rest untouched.
        try
        {
            foreach (FloorOpening floorOpening in SelectedFloor!
                         .Openings.Where(o => o.IsValidForCreateReinforcement))
            {
                floorOpening.Selected = false;
            }

        }
        catch (Exception exception)
        {
            ExceptionBox.Show(exception);
        }
    }, _ => SelectedFloor is not null);
    #endregion

    /// <summary>
    /// Resets maximum to 1, value to 0 and text to empty; Analysis calls it before and after its
    /// loop, and Reinforcement calls it at the end when the window stays open.
    /// </summary>
    private void ClearProgressBar()
    {
        ProgressMaximum = 1;
        // Render priority makes the reset show promptly even while the UI thread is busy.
        _parentWindow?.SetProgressValue(0, DispatcherPriority.Render);
        _parentWindow?.SetProgressText(string.Empty, DispatcherPriority.Render);
    }

    /// <summary>
    /// The selector returns null when nothing should change; any non-null list, even an empty one,
    /// replaces the current selection and clears earlier analysis.
    /// </summary>
    private void ProcessSlabsSelection(Func<List<Element>?> selectAction)
    {
        try
        {
            // The selector may throw OperationCanceledException when the user aborts a pick; that
            // exception is handled as a silent no-op below.
            var floors = selectAction();
            // Null keeps the existing selection, analysis results and button states intact.
            if (floors != null)
            {
                // Both actions are disabled before the lists are rebuilt, so neither button stays
                // active for floors that are no longer shown.
                IsEnableAnalysis = false;
                IsEnableReinforcementCreation = false;

                // AnalyzedAdvancedFloors is also cleared, so settings prepared for the previous
                // selection can no longer be reinforced.
                SelectedAdvancedFloors.Clear();
                AnalyzedAdvancedFloors.Clear();
                // Every element is cast to Floor, so each selector must return floors only; any
                // other element type would throw and be reported by ExceptionBox.
                foreach (var floor in floors)
                {
                    // A fresh wrapper is created for each floor, so per-floor settings edited
                    // before a new selection are not carried over.
                    var advFloor = new AdvancedFloor((Floor)floor);
                    SelectedAdvancedFloors.Add(advFloor);
                }

                // Analysis becomes available only when at least one floor was selected; an empty
                // selection leaves it disabled.
                if (SelectedAdvancedFloors.Any())
                    IsEnableAnalysis = true;
            }
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            // do nothing
        }
        catch (Exception exception)
        {
            // Any other failure during selection is shown to the user; the lists may then be
            // partly filled.
            ExceptionBox.Show(exception);
        }
    }

    /// <summary>
    /// Materialized with ToList because the selector contract expects a List, and because the
    /// iterator reads the document lazily.
    /// </summary>
    private void ReSelectSlabs() => ProcessSlabsSelection(() => GetPreviousSelectedSlabs().ToList());

    /// <summary>
    /// Resolves stored ids to floors that still exist in the active document and pass the slab
    /// selection filter; missing or non-floor elements are skipped silently.
    /// </summary>
    private IEnumerable<Element> GetPreviousSelectedSlabs()
    {
        var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
        // Relies on _previousSelectedSlabIds being set, which only the window constructor does;
        // the command using this path is disabled when the list is empty.
        foreach (var id in _previousSelectedSlabIds!)
        {
            var elementId = new ElementId(id);
            var element = doc.GetElement(elementId);
            // The type pattern both checks and casts, so deleted ids (null element) and elements
            // of other types drop out in the same test.
            if (element is Floor floor &&
                SlabsSelectionFilter.IsAllowableElement(floor))
            {
                yield return floor;
            }
        }
    }

    /// <summary>
    /// Yields nothing when there is no active graphical view or the stored text is empty.
    /// </summary>
    private IEnumerable<long> GetPreviousSelectedWallIds()
    {
        var activeView = ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
        // Non-graphical views such as schedules are not considered, so the stored list is only
        // visible from a graphical view.
        if (activeView != null)
        {
            var saved = activeView.GetExtParameter("PreviousSelectedSlabs");
            // IsNullOrEmpty covers both a missing parameter value and an empty string.
            if (!string.IsNullOrEmpty(saved))
            {
                // Each comma-separated piece is parsed separately, so "12,x,34" yields 12 and 34
                // and skips the invalid entry.
                foreach (var idString in saved.Split(','))
                {
                    // Only entries parsing as int are yielded; everything else is ignored rather
                    // than reported.
                    if (int.TryParse(idString, out int id))
                        yield return id;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds AnalyzedAdvancedFloors from scratch: drops floors deleted since selection, clears
    /// caches, then initializes each remaining floor and reports failures in a result dialog.
    /// </summary>
    private void Analysis()
    {
        try
        {
            // The window is disabled for the duration; the finally block below re-enables it even
            // when an exception escapes.
            IsEnabled = false;
            // Clearing first guarantees that a floor which fails initialization this time is not
            // left from an earlier analysis.
            AnalyzedAdvancedFloors.Clear(); 
            RebarTypeService.Instance.ClearCache();
            RebarShapeSearchService.Instance.ClearCache();
            // Floors deleted from the model since selection are removed before counting, so the
            // progress maximum matches the loop.
            RemoveNotExists();
            // clear cached data
            foreach (AdvancedFloor advancedFloor in SelectedAdvancedFloors)
            {
                // Per-floor caches are reset so initialization recomputes from the current model
                // instead of reusing earlier results.
                advancedFloor.ClearAnalysisCache();
            }
            // progress bar
            ClearProgressBar();
            // The maximum equals the floor count and the loop sets value i + 1, so with 3 floors
            // the bar reads 1, 2, 3 and is full on the last floor.
            ProgressMaximum = SelectedAdvancedFloors.Count;

            // Errors are collected locally and shown once after the loop instead of interrupting
            // it for each floor.
            var resultService = new ResultService();
            
            // default
            var defaultReinforcementData = ReinforcementDataStorageService.LoadDefault<SlabReinforcementData>();
            // The default settings loaded just above are read once and shared by every
            // TryToInitialize call in this loop.
            for (var i = 0; i < SelectedAdvancedFloors.Count; i++)
            {
                // The text shows the zero-based index, while the bar value shows the one-based
                // step.
                _parentWindow?.SetProgressText(Language.GetItem("p1") + 
                                               $" {i}/{SelectedAdvancedFloors.Count}", DispatcherPriority.Render);
                _parentWindow?.SetProgressValue(i + 1, DispatcherPriority.Render);
                var advFloor = SelectedAdvancedFloors[i];
                
                // Successful floors go to the analyzed list; a failure with an empty message is
                // dropped silently and the floor is simply absent from the results.
                if (advFloor.TryToInitialize(defaultReinforcementData, out var errorMessage))
                {
                    AnalyzedAdvancedFloors.Add(advFloor);
                }
                else
                {
                    // Only failures that carry a message are reported, tagged with the floor id so
                    // the user can locate them.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        resultService.Add(
                            Language.GetItem("e2") + ": " + errorMessage, advFloor.Floor.Id.ToString(), 
                            ModPlusAPI.Enums.ResultItemType.Error);
                    }
                }
            }
            
            // Shows all collected errors titled with item e1, joined with "; "; nothing is listed
            // when every floor initialized.
            resultService.Show(_parentWindow, Language.GetItem("e1"), "; ");
            // Re-enabled here as well as in finally so the window is usable before the following
            // property changes notify bindings.
            IsEnabled = true;
            IsEnableReinforcementCreation = true;
            // Creation is enabled even if no floor was analyzed successfully; Reinforcement then
            // reports that nothing is selected.
            IsEnableAnalysis = false; // только одно создание возможно, поэтому кнопка анализа будет активна после нового выбора плит
        }
        catch (Exception exception)
        {
            ExceptionBox.Show(exception);
        }
        finally
        {
            // Runs on both success and failure; after an exception IsEnableReinforcementCreation
            // keeps its previous value.
            IsEnabled = true;
            ClearProgressBar();
        }
    }
    
    /// <summary>
    /// Walks backwards so RemoveAt does not shift items that have not been checked yet; walking
    /// forwards would skip the element after each removed one.
    /// </summary>
    private void RemoveNotExists()
    {
        for (int i = SelectedAdvancedFloors.Count - 1; i >= 0; i--)
        {
            if (!SelectedAdvancedFloors[i].StillExists())
                SelectedAdvancedFloors.RemoveAt(i);
        }
    }

    #region Reinforcement

    /// <summary>
    /// Reinforcement
    /// </summary>
    public ICommand ReinforcementCommand => new RelayCommand(Reinforcement);

    /// <summary>
    /// Creates reinforcement on checked analyzed floors in a fixed order per floor: help lines,
    /// background, ends, openings, cover; parameter copying onto rebar-in-system elements follows
    /// after the loop.
    /// </summary>
    private void Reinforcement()
    {
        // _doc is shared with all private helpers below, so it must be set before any of them
        // runs.
        _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
        
        // When none of the four global creation switches is on, the user is told and nothing is
        // changed; comparing with true simply tests for false here.
        if (Settings.Instance.CreateBackgroundReinforcement != true
            && Settings.Instance.CreateAdditionalReinforcement != true
            && Settings.Instance.CreateEndsReinforcement != true
            && Settings.Instance.CreateFramingHoles != true)
        {
            // The message is shown without awaiting; the method returns immediately after starting
            // it.
            _ = DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("m24"), null);
            return;
        }
        
        // Only floors checked by the user and still present in the model are processed; a floor
        // deleted after analysis is skipped without a message.
        var advancedFloors = AnalyzedAdvancedFloors
            .Where(p => p.Selected && p.ElementExists())
            .ToList();
        
        // With no floor left after filtering, a message explains that nothing is selected and the
        // model is not touched.
        if (!advancedFloors.Any())
        {
            _ = DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("m25"), null);
            return;
        }
        
        // Counts rebar shape types in the document; with none, the user must confirm before
        // creation continues.
        var rebarShapeElements = new FilteredElementCollector(_doc)
            .OfClass(typeof(RebarShape))
            .WhereElementIsElementType()
            .ToList();
        if (!rebarShapeElements.Any())
        {
            // Answering no aborts before any transaction starts, so the window stays enabled.
            if (!ModPlusAPI.Windows.MessageBox.ShowYesNo(Language.GetItem("m27"), MessageBoxIcon.Question))
                return;
        }

        // The window is disabled until the event runs; it is re-enabled only when it stays open at
        // the end, otherwise it is closed.
        IsEnabled = false;
        // All model changes run inside this queued action, so the code after it in this method
        // finishes first and the work happens later.
        RenbeRiaEvent.Run(() =>
        {
            // The group is named after the plugin, and Assimilate at the end merges every inner
            // transaction into a single undo step.
            using (var tg = new TransactionGroup(_doc, Language.GetPluginLocalName(ModPlusConnector.Instance)))
            {
                // The shape clean service collects right after the group starts and cleans just
                // before it is assimilated, bracketing all creation; FixCover then runs before any
                // removal or creation.
                tg.Start();

                // очистка формы
                RebarShapeCleanService.Collect();

                // исправление плит
                FixCover(advancedFloors);

                // Area reinforcements whose parameters should be copied to their bars are
                // collected across all floors and processed after the loop in one transaction.
                var areaReinforcements = new List<AreaReinforcement>();
                // Every created area reinforcement with its layer flags, across all floors, for
                // SetParametersToRebarInSystems after the loop.
                var areaReinforcementInfos = new List<AreaReinforcementInfo>();

                // A new result service per run, so messages from earlier runs are not shown again.
                _resultService = new ResultService();
                // Previously shown bend-rule errors are reset, so each run can report them afresh;
                // the rebar type cache is cleared on the next line for the same run.
                RebarBendRuleService.Instance.ClearShowedErrors();
                RebarTypeService.Instance.ClearCache();
                // Any exception escaping the per-floor handling ends the whole loop and is shown;
                // the window handling, result display and Assimilate below still run.
                try
                {
                    // удаление старых армирований на каждой из плит
                    if (Settings.Instance.RemoveReinforcementOption != RemoveReinforcementOption.NotRemove)
                    {
                        // Removal happens in its own transaction before anything is created,
                        // because new elements carry the same tags and would otherwise be deleted
                        // too.
                        _parentWindow.SetProgressText(Language.GetItem("p8"), DispatcherPriority.Background);
                        // The removal option decides which tagged categories are deleted;
                        // NotRemove skips this block entirely.
                        using (var t = new Transaction(_doc, "Remove old reinforcement"))
                        {
                            t.Start();
                            RemoveOldReinforcement(advancedFloors);
                            t.Commit();
                        }
                    }

                    // count
                    var progressMax = GetProgressMaximum(advancedFloors);
                    // GetProgressMaximum counts the same steps that increment pb below, so the two
                    // must change together.
                    ProgressMaximum = progressMax;
                    // Incremented once per background, per end direction, per opening and once at
                    // the end, matching GetProgressMaximum.
                    var pb = 0;
                    // Each floor's stages commit separately, so a failure in one stage of one
                    // floor does not undo work already done on other floors.
                    foreach (var advancedFloor in advancedFloors)
                    {
                        SlabReinforcementData? oldReinforcementData = null;

                        // A full copy is made because the lines below change the floor's live
                        // settings during creation.
                        if (Settings.Instance.NotCloseWindow)
                        {
                            // если остаемся в окне, то после армирования восстанавливаем исходные настройки,
                            // чтобы использовались значения расчетные, а не введенные
                            oldReinforcementData = new SlabReinforcementData();
                            oldReinforcementData.SetFrom(advancedFloor.ReinforcementData);
                        }

                        // Short alias for the floor's live settings object; changes made through
                        // it affect the floor's data directly.
                        var rd = advancedFloor.ReinforcementData; // short name
                        // Data adjustment and cache clearing happen before help lines are
                        // calculated, so the calculation sees the adjusted data.
                        rd.ChangeReinforcementDataByMeshCount();
                        rd.ClearBackgroundTopAndBottomCoverCachedValue();
                        // The floor's cached geometry data is dropped so help lines are calculated
                        // against the current model.
                        advancedFloor.ClearCachedData();

                        // calculate help lines
                        try
                        {
                            // Help lines are calculated in a separate transaction; the background,
                            // end and opening calculations below depend on them.
                            using (var t = new Transaction(_doc, "Calculate help lines"))
                            {
                                t.Start();
                                ReinforcementCalculationService.CalculateBackgroundHelpLines(advancedFloor);
                                t.Commit();
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failure here shows an exception box immediately, unlike later
                            // stages, which only add to the result list.
                            exception.ShowInExceptionBox();
                            // Skips everything else for this floor, including the settings restore
                            // at the end of the loop body.
                            continue;
                        }
                        
                        // With SetToZero the floor's rebar cover is zeroed before creation, which
                        // is why the covers in the area reinforcement code use the full offsets
                        // for this mode.
                        if (advancedFloor.ReinforcementData.SlabEndCovers == CoverBehavior.SetToZero)
                        {
                            // No explicit transaction is opened around this call here; it runs
                            // inside the open transaction group.
                            advancedFloor.Floor.SetZeroRebarCover();
                        }

                        // Stays null when background reinforcement is not created; it is only read
                        // when the same conditions hold.
                        List<AreaReinforcementInfo>? currentSlabAreaReinforcements = null;

                        // background
                        if (Settings.Instance.CreateBackgroundReinforcement
                            && rd.CreateBackgroundReinforcement)
                        {
                            // One progress step per floor for the background stage.
                            pb++;
                            _parentWindow.SetProgressText(
                                Language.GetItem("p2") + ": " + pb + "/" + progressMax + " [id: " +
                                advancedFloor.Floor.Id + "]", DispatcherPriority.Background);
                            _parentWindow.SetProgressValue(pb, DispatcherPriority.Background);
                            try
                            {
                                // If anything below throws, the transaction is disposed without
                                // Commit and the background of this floor is rolled back as a
                                // whole.
                                using (var t = new Transaction(_doc, "Create background reinforcement"))
                                {
                                    // The warning swallower is attached before Start, so it
                                    // applies to failures raised during this transaction.
                                    WarningSwallower.Set(t);
                                    t.Start();
                                    // Returns area reinforcements only for the area-reinforcement
                                    // creation type; for individual rebars the list is empty and
                                    // the type and parameter steps below do nothing.
                                    currentSlabAreaReinforcements = CreateBackgroundReinforcement(advancedFloor);
                                    
                                    // ОПРЕДЕЛЯЕМ НАЧАЛЬНЫЙ ТИП ОБЛАСТИ АРМИРОВАНИЯ.
                                    // ЗАТЕМ ПРИ ОПРЕДЕЛЕНИИ ПАРАМЕТРОВ АРМИРОВАНИЯ ЭТОТ
                                    // ТИП МЕНЯЕТСЯ В СООТВЕТСТВИИ У ПОЛЬЗОВАТЕЛЬСКИМ.
                                    AreaReinforcementType? type = ElementCollectorUtils.GetAreaReinforcementType(rd.AreaReinforcementType);
                                    // When the configured type is not found, the elements keep the
                                    // default area reinforcement type they were created with.
                                    if (type != null)
                                    {
                                        foreach (var areaReinforcementInfo in currentSlabAreaReinforcements)
                                        {
                                            areaReinforcementInfo.AreaReinforcement.ChangeTypeId(type.Id);
                                        }
                                    }
                                    
                                    // запоминаем координаты для последующего копирования параметров армирования
                                    if (rd.AreaReinforcementTranslateParametersToRebarInSystem)
                                    {
                                        // Only floors that request parameter translation
                                        // contribute here; the list is used by
                                        // TranslateParametersToRebarInSystem after all floors.
                                        areaReinforcements.AddRange(currentSlabAreaReinforcements
                                            .Select(i => i.AreaReinforcement));
                                    }

                                    // Every created area reinforcement is recorded, regardless of
                                    // the translation option.
                                    foreach (var currentSlabAreaReinforcement in currentSlabAreaReinforcements)
                                    {
                                        areaReinforcementInfos.Add(currentSlabAreaReinforcement);
                                    }

                                    // Edge filler rods are created inside the same transaction, so
                                    // they roll back together with the background on failure.
                                    CreateBackgroundReinforcementEdgeFillerRods(advancedFloor);
                                    t.Commit();
                                }
                            }
                            catch (Exception exception)
                            {
                                // The error is recorded with the floor id and processing continues
                                // with the ends and openings of the same floor.
                                _resultService.Add(Language.GetItem("e9") + " " + exception.Message,
                                    advancedFloor.Floor.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Error);
                            }
                        }

                        // определение линии подложки (только для ускоренного)
                        // этот код обязательно размещать до определения линий для сеток
                        try
                        {
                            // Only the area reinforcement creation type needs help lines derived
                            // from the created elements; for individual rebars they came from
                            // CalculateBackgroundHelpLines.
                            if (Settings.Instance.CreateBackgroundReinforcement
                                && rd.CreateBackgroundReinforcement
                                && rd.BackgroundReinforcementCreationType ==
                                BackgroundReinforcementCreationType.AreaReinforcement)
                            {
                                // The area reinforcement help lines must be defined before the end
                                // and opening stages, which read them.
                                ReinforcementCalculationService.DefineBackgroundHelpLinesByAreaReinforcement(
                                    advancedFloor,
                                    currentSlabAreaReinforcements.Select(i => i.AreaReinforcement).ToList());
                            }
                        }
                        catch (Exception exception)
                        {
                            // Failure of this step is reported, and the rest of the floor is
                            // skipped.
                            _resultService.Add(
                                Language.GetItem("e13") + " " + exception.Message,
                                advancedFloor.Floor.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Error);
                            // Skips ends, openings, cover setting and the settings restore for
                            // this floor.
                            continue;
                        }

                        // ends
                        if (Settings.Instance.CreateEndsReinforcement && rd.LongitudinalCreateUShapedOnEnds
                            && rd.BackgroundMeshCount == 2)
                        {
                            // Ends are created only with two meshes; the longitudinal and
                            // transverse ends are separate stages, each with its own progress step
                            // and transaction.
                            pb++;
                            _parentWindow.SetProgressText(
                                Language.GetItem("p4") + ": " + pb + "/" + progressMax + " [id: " +
                                advancedFloor.Floor.Id + "]", DispatcherPriority.Background);
                            _parentWindow.SetProgressValue(pb, DispatcherPriority.Background);
                            try
                            {
                                try
                                {
                                    // The failure handler is attached just for this transaction
                                    // and detached in finally, so it does not affect later
                                    // transactions or other Revit operations.
                                    ModPlus.UiApplication.Application.FailuresProcessing += ApplicationOnFailuresProcessing;
                                    using (var t = new Transaction(_doc, "Create ends reinforcement"))
                                    {
                                        t.Start();
                                        CreateUShapedReinforcementOnSlabEnds(advancedFloor, true);
                                        t.Commit();
                                    }
                                }
                                catch (Exception exception)
                                {
                                    _resultService.Add(Language.GetItem("e10") + " " + exception.Message,
                                        advancedFloor.Floor.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Error);
                                }
                            }
                            finally
                            {
                                // Detached in finally so the handler is removed even when the
                                // transaction throws.
                                ModPlus.UiApplication.Application.FailuresProcessing -= ApplicationOnFailuresProcessing;
                            }
                        }

                        // ends on transversal
                        if (Settings.Instance.CreateEndsReinforcement && rd.TransverseCreateUShapedOnEnds
                            && rd.BackgroundMeshCount == 2)
                        {
                            // Same sequence as the longitudinal ends, passing false to create the
                            // transverse U-shaped bars.
                            pb++;
                            _parentWindow.SetProgressText(
                                Language.GetItem("p4") + ": " + pb + "/" + progressMax + " [id: " +
                                advancedFloor.Floor.Id + "]", DispatcherPriority.Background);
                            _parentWindow.SetProgressValue(pb, DispatcherPriority.Background);
                            try
                            {
                                try
                                {
                                    ModPlus.UiApplication.Application.FailuresProcessing += ApplicationOnFailuresProcessing;
                                    using (var t = new Transaction(_doc, "Create ends reinforcement"))
                                    {
                                        t.Start();
                                        // The second argument selects the direction; false means
                                        // transverse bar type, data and parameters.
                                        CreateUShapedReinforcementOnSlabEnds(advancedFloor, false);
                                        t.Commit();
                                    }
                                }
                                catch (Exception exception)
                                {
                                    _resultService.Add(Language.GetItem("e10") + " " + exception.Message,
                                        advancedFloor.Floor.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Error);
                                }
                            }
                            finally
                            {
                                ModPlus.UiApplication.Application.FailuresProcessing -= ApplicationOnFailuresProcessing;
                            }
                        }

                        // opening
                        if (Settings.Instance.CreateFramingHoles && rd.BackgroundMeshCount == 2
                            && advancedFloor.Openings?.Any() == true)
                        {
                            // One union service per floor; items from all openings of the floor
                            // are collected and merged after the opening loop.
                            UnionRebarService unionRebarService = new UnionRebarService();
                            // Only checked openings valid for reinforcement are processed,
                            // matching the count in GetProgressMaximum.
                            var selectedOpenings = advancedFloor.Openings
                                .Where(o => o.Selected && o.IsValidForCreateReinforcement).ToList();
                            // Each opening gets its own transaction, so a failing opening is
                            // rolled back alone and the others stay.
                            for (var i = 0; i < selectedOpenings.Count; i++)
                            {
                                pb++;
                                // The text uses the zero-based index within this floor's openings,
                                // while the bar uses the global counter pb.
                                _parentWindow.SetProgressText(
                                    Language.GetItem("p5") + ": " + i + "/" +
                                    selectedOpenings.Count + " [id: " +
                                    advancedFloor.Floor.Id + "]", DispatcherPriority.Background);
                                _parentWindow.SetProgressValue(pb, DispatcherPriority.Background);
                                try
                                {
                                    try
                                    {
                                        // The same failure handler as for ends is attached only
                                        // around each opening's transaction.
                                        ModPlus.UiApplication.Application.FailuresProcessing +=
                                            ApplicationOnFailuresProcessing;
                                        using (var t = new Transaction(_doc, "Hole framing"))
                                        {
                                            t.Start();
                                            // for union rebars group
                                            CreateOpeningReinforcement(
                                                selectedOpenings[i], out var openingUnionRebarItems);
                                            // Union items from straight longitudinal and
                                            // transverse bars are kept for the merge step; other
                                            // opening bar kinds produce no items.
                                            unionRebarService.AddItems(openingUnionRebarItems);
                                            t.Commit();
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        _resultService.Add(
                                            Language.GetItem("e12") + " " + exception.Message,
                                            advancedFloor.Floor.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Error);
                                    }
                                }
                                finally
                                {
                                    // Detached in finally so the handler never outlives the
                                    // opening's transaction.
                                    ModPlus.UiApplication.Application.FailuresProcessing -=
                                        ApplicationOnFailuresProcessing;
                                }
                            }

                            // The merge runs in a separate transaction after all openings of the
                            // floor, so it can combine bars created for different openings.
                            using (var t = new Transaction(_doc, "Union rebars"))
                            {
                                t.Start();
                                // The union service reports its problems into the shared result
                                // service.
                                unionRebarService.Union(_resultService);
                                t.Commit();
                            }
                        }

                        // With CalculateByReinforcement, the floor's covers are set from the real
                        // covers of the created meshes, converted from feet to millimetres, plus
                        // the configured end cover.
                        if (advancedFloor.ReinforcementData.SlabEndCovers == CoverBehavior.CalculateByReinforcement)
                        {
                            // Runs after all creation for the floor, so the covers computed from
                            // the meshes describe the reinforcement just created.
                            advancedFloor.Floor.SetRebarCover(
                                rd.GetRealTopRebarCoverForSlabFt().FtToMm(),
                                rd.GetRealBottomRebarCoverForSlabFt().FtToMm(),
                                rd.RebarsEndCover);
                        }

                        // Restores the snapshot taken at the start of this floor's iteration, so
                        // the window shows the settings as they were before creation.
                        if (Settings.Instance.NotCloseWindow)
                        {
                            // если остаемся в окне, то после армирования восстанавливаем исходные настройки,
                            // чтобы использовались значения расчетные, а не введенные
                            advancedFloor.ReinforcementData.SetFrom(oldReinforcementData!);
                        }
                    }
                
                    // Runs once after all floors, only when at least one floor asked for
                    // parameters to be copied from area reinforcement to its bars.
                    if (areaReinforcements.Any())
                    {
                        using (var t = new Transaction(_doc, "Translate parameters"))
                        {
                            t.Start();
                            // Copies string parameters from each area reinforcement to its
                            // rebar-in-system elements.
                            TranslateParametersToRebarInSystem(areaReinforcements);
                            t.Commit();
                        }
                    }

                    // Applies per-layer parameter sets to the bars inside every created area
                    // reinforcement.
                    if (areaReinforcementInfos.Any())
                    {
                        using (var t = new Transaction(_doc, "Set parameters to rebar in systems"))
                        {
                            t.Start();
                            // Layer assignment depends on each element's AreaReinforcementInfo and
                            // on the floor's layering mode.
                            SetParametersToRebarInSystems(areaReinforcementInfos);
                            t.Commit();
                        }
                    }

                    // final
                    pb++;
                    // The final progress step matches the extra 1 added at the end of
                    // GetProgressMaximum.
                    _parentWindow.SetProgressText(Language.GetItem("p12") + "...", DispatcherPriority.Background);
                    _parentWindow.SetProgressValue(pb, DispatcherPriority.Background);

                }
                catch (Exception exception)
                {
                    // Exceptions reaching here abort the remaining floors; transactions already
                    // committed stay in the group and are kept by Assimilate.
                    exception.ShowInExceptionBox();
                }

                // after
                if (!Settings.Instance.NotCloseWindow)
                {
                    // When the window closes, its IsEnabled state does not matter; otherwise the
                    // progress is reset and the window is enabled again below.
                    _parentWindow.Close();
                }
                else
                {
                    ClearProgressBar();
                    IsEnabled = true;
                }

                // Results are parented to the window when it stays open and to the main Revit
                // window otherwise, because the plugin window has just been closed.
                if (Settings.Instance.NotCloseWindow)
                    _resultService.Show(_parentWindow, null, "; ");
                else
                    _resultService.Show(ModPlus.GetRevitWindowHandle(), null, "; ");
            
                // Clean pairs with the Collect call at the start of the group and runs after all
                // creation.
                RebarShapeCleanService.Clean();
            
                // Merges every committed inner transaction into one undo entry named after the
                // plugin.
                tg.Assimilate();
            }
        });
    }

    /// <summary>
    /// Resolves failures with one specific failure definition id by deleting the involved elements
    /// and proceeding with commit; all other failures are left to Revit's normal handling.
    /// </summary>
    private void ApplicationOnFailuresProcessing(object? sender, FailuresProcessingEventArgs e)
    {
        // The accessor gives the failure messages raised by the transaction being committed.
        var failuresAccessor = e.GetFailuresAccessor();
        foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
        {
            // The id is compared by Guid only; every matching failure in the list is resolved.
            if (failure.GetFailureDefinitionId().Guid == Guid.Parse("4792f05a-eb7b-49e0-b80b-0e59edc4d2b5"))
            {
                // DeleteElements removes the elements causing this failure instead of rolling back
                // the whole transaction.
                failure.SetCurrentResolutionType(FailureResolutionType.DeleteElements);
                failuresAccessor.ResolveFailure(failure);
                // ProceedWithCommit lets the transaction commit after the failures are resolved;
                // it is set only when at least one matching failure was found.
                e.SetProcessingResult(FailureProcessingResult.ProceedWithCommit);
            }
        }
    }
    
    /// <summary>
    /// Finds floors lacking cover parameters and toggles their structural flag off and then on, in
    /// two committed transactions, before any reinforcement is created.
    /// </summary>
    private void FixCover(IEnumerable<AdvancedFloor> advancedFloors)
    {
        // Materialized once so both transactions work on the same floor list.
        var floors = GetFloorsWithInvalidCover(advancedFloors).ToList();
        if (floors.Any())
        {
            // The first transaction sets the flag to 0 and commits, so the second transaction
            // starts from a committed non-structural state.
            using (var tr = new Transaction(_doc, "Set is structural to 0"))
            {
                tr.Start();
                foreach (var floor in floors)
                {
                    var parameter = floor.get_Parameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL);
                    parameter?.Set(0);
                }

                tr.Commit();
            }

            // The second transaction sets the flag back to 1; a floor without the parameter is
            // skipped in both steps because of the null-conditional Set.
            using (var tr = new Transaction(_doc, "Set is structural to 1"))
            {
                tr.Start();
                foreach (var floor in floors)
                {
                    var parameter = floor.get_Parameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL);
                    parameter?.Set(1);
                }

                tr.Commit();
            }
        }
    }

    /// <summary>
    /// Returns floors whose parameter map contains none of the three built-in cover parameters; a
    /// floor with at least one of them is considered valid.
    /// </summary>
    private IEnumerable<Floor> GetFloorsWithInvalidCover(IEnumerable<AdvancedFloor> selectedAdvancedFloors)
    {
        // Top, bottom and other cover; the presence of any one of them is enough to skip the
        // floor.
        var namesToCheck = new List<BuiltInParameter>
        {
            BuiltInParameter.CLEAR_COVER_TOP,
            BuiltInParameter.CLEAR_COVER_BOTTOM,
            BuiltInParameter.CLEAR_COVER_OTHER,
        };
        // Keyed by element id, so a floor listed twice is returned once.
        var dictionary = new Dictionary<ElementId, Floor>();
        foreach (AdvancedFloor advancedFloor in selectedAdvancedFloors)
        {
            // A floor already added is not checked again.
            if (dictionary.ContainsKey(advancedFloor.Floor.Id))
                continue;
            var hasValid = false;
            // Parameters are compared by their built-in id, so project or shared parameters with
            // the same name do not count.
            foreach (Parameter p in advancedFloor.Floor.ParametersMap)
            {
                if (namesToCheck.Contains(((InternalDefinition)p.Definition).BuiltInParameter))
                {
                    hasValid = true;
                    break;
                }
            }

            // Valid floors are skipped; only floors without any cover parameter reach the
            // dictionary.
            if (hasValid)
                continue;
            if (!dictionary.ContainsKey(advancedFloor.Floor.Id))
                dictionary.Add(advancedFloor.Floor.Id, advancedFloor.Floor);
        }

        // The result is lazy over the dictionary; FixCover materializes it immediately.
        return dictionary.Select(p => p.Value);
    }

    /// <summary>
    /// Collects hosted elements to delete based on their tag and the current creation switches,
    /// then deletes them all in one call.
    /// </summary>
    private void RemoveOldReinforcement(IEnumerable<AdvancedFloor> selectedAdvancedFloors)
    {
        // With RemoveAll every category below is removed regardless of what this run will create;
        // with the other option only categories about to be recreated are removed.
        var removeAllReinforcement = Settings.Instance.RemoveReinforcementOption == RemoveReinforcementOption.RemoveAll;

        List<ElementId> idsToDelete = new List<ElementId>();
        foreach (var advancedFloor in selectedAdvancedFloors)
        {
            // Host data gives the area reinforcements and rebars hosted by this floor.
            var rebarHostData = RebarHostData.GetRebarHostData(advancedFloor.Floor);

            // Only area reinforcements tagged as background mesh are considered; other area
            // reinforcements in the host stay.
            var areaReinforcements = rebarHostData.GetAreaReinforcementsInHost();
            if (areaReinforcements != null)
            {
                foreach (var ar in areaReinforcements)
                {
                    // The tag read from the extended parameter; elements without a tag do not
                    // match any of the tag comparisons.
                    var rt = ar.GetExtParameter(ReinType);
                    // The && binds tighter than ||, so the test reads (global background switch
                    // and floor background flag) or remove-all.
                    if (Settings.Instance.CreateBackgroundReinforcement && advancedFloor.ReinforcementData.CreateBackgroundReinforcement || removeAllReinforcement)
                        if (rt == BackgroundMesh)
                            idsToDelete.Add(ar.Id);
                }
            }

            var rebars = rebarHostData.GetRebarsInHost();
            if (rebars != null)
            {
                foreach (var rebar in rebars)
                {
                    // Rebars are tested against each category independently, so one rebar id can
                    // be added more than once.
                    var rt = rebar.GetExtParameter(ReinType);
                    if (Settings.Instance.CreateBackgroundReinforcement && advancedFloor.ReinforcementData.CreateBackgroundReinforcement || removeAllReinforcement)
                        if (rt == BackgroundMesh)
                            idsToDelete.Add(rebar.Id);

                    // End bars are removed when ends are enabled globally and in at least one
                    // direction on the floor, or when everything is removed.
                    if (Settings.Instance.CreateEndsReinforcement && (advancedFloor.ReinforcementData.LongitudinalCreateUShapedOnEnds 
                                                                      || advancedFloor.ReinforcementData.TransverseCreateUShapedOnEnds) || removeAllReinforcement)
                    {
                        if (rt == UShapedOnSlabEnds)
                            idsToDelete.Add(rebar.Id);
                    }

                    // Opening bars are removed whenever framing of holes is enabled globally,
                    // without looking at which openings are checked.
                    if (Settings.Instance.CreateFramingHoles || removeAllReinforcement)
                    {
                        // With remove-all this condition is true for every hosted rebar, so
                        // untagged rebars in the host are deleted as well.
                        if (removeAllReinforcement ||
                            rt == FloorOpeningStraight ||
                            rt == FloorOpeningUShaped ||
                            rt == FloorOpeningDiagonal ||
                            rt == FloorOpeningTiedStirrups)
                            idsToDelete.Add(rebar.Id);
                    }
                }
            }
        }

        // A single Delete call removes all collected ids inside the caller's transaction.
        if (idsToDelete.Any())
            _doc!.Delete(idsToDelete);
    }

    /// <summary>
    /// For each area reinforcement, copies every string parameter value onto the same parameter of
    /// each rebar-in-system element it contains.
    /// </summary>
    private void TranslateParametersToRebarInSystem(IEnumerable<AreaReinforcement> areaReinforcements)
    {
        foreach (var areaReinforcement in areaReinforcements)
        {
            // All parameters are scanned, including built-in ones, and only string-valued ones are
            // copied.
            foreach (Parameter parameter in areaReinforcement.Parameters.OfType<Parameter>())
            {
                // Only internal definitions carry a BuiltInParameter id, which is needed to choose
                // the lookup below.
                if (parameter.Definition is not InternalDefinition definition)
                    continue;
                // Non-string parameters are skipped, so numbers, ids and yes/no values are never
                // copied.
                if (parameter.StorageType != StorageType.String)
                    continue;
                var bip = definition.BuiltInParameter;
                var pName = definition.Name;
                // The same parameter is looked up on every bar of the system, so a system with 40
                // bars performs 40 lookups per parameter.
                foreach (var rebarInSystemId in areaReinforcement.GetRebarInSystemIds())
                {
                    if (areaReinforcement.Document.GetElement(rebarInSystemId) is RebarInSystem rebarInSystem)
                    {
                        // The value -1 is BuiltInParameter.INVALID, which non-built-in parameters
                        // report; those are found by name instead.
                        var systemParameter = (long)bip != -1
                            ? rebarInSystem.get_Parameter(bip)
                            : rebarInSystem.LookupParameter(pName);
                        if (systemParameter == null)
                            continue;
                        // A failing Set, such as on a read-only parameter, is ignored so the
                        // remaining parameters and bars are still processed.
                        try
                        {
                            systemParameter.Set(parameter.AsString());
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Dispatches on the background creation type; only the area reinforcement path returns
    /// elements, the individual rebar path returns an empty list.
    /// </summary>
    private List<AreaReinforcementInfo> CreateBackgroundReinforcement(AdvancedFloor advancedFloor)
    {
        // коллекция областей армирования перемещения
        var result = new List<AreaReinforcementInfo>();

        // A creation type not listed here creates nothing and also returns an empty list.
        switch (advancedFloor.ReinforcementData.BackgroundReinforcementCreationType)
        {
            case BackgroundReinforcementCreationType.AreaReinforcement:
                // AddRange enumerates the lazy iterator here, so all area reinforcements are
                // created at this point, inside the caller's open transaction.
                result.AddRange(CreateBackgroundReinforcementAsAreaReinforcement(advancedFloor));
                break;
            case BackgroundReinforcementCreationType.IndividualRebars:
                // Individual rebars are not tracked, so later area reinforcement steps in
                // Reinforcement see nothing for this floor.
                CreateBackgroundReinforcementAsIndividualRebars(advancedFloor);
                break;
        }

        // Returned as a materialized list, so the caller can enumerate it several times without
        // creating elements again.
        return result;
    }

    /// <summary>
    /// Создание арматуры основы
    /// </summary>
    private IEnumerable<AreaReinforcementInfo> CreateBackgroundReinforcementAsAreaReinforcement(AdvancedFloor advancedFloor)
    {
        // сокращения
        var rd = advancedFloor.ReinforcementData;

        // параметры армирования
        var topMeshLongitudinalRebarBarType = rd.BackgroundTopMeshLongitudinalWorkingRebarBarType.GetRebarBarType(RebarNamedShape.Straight, true);
        // Types are resolved for straight bars; if a top type cannot be resolved, nothing is
        // created for this floor.
        var topMeshTransverseRebarBarType = rd.BackgroundTopMeshTransverseWorkingRebarBarType.GetRebarBarType(RebarNamedShape.Straight, true);
        var bottomMeshLongitudinalRebarBarType = rd.BackgroundBottomMeshLongitudinalWorkingRebarBarType.GetRebarBarType(RebarNamedShape.Straight, true);
        var bottomMeshTransverseRebarBarType = rd.BackgroundBottomMeshTransverseWorkingRebarBarType.GetRebarBarType(RebarNamedShape.Straight, true);

        // yield break means the caller receives an empty sequence, without an error.
        if (topMeshLongitudinalRebarBarType == null || topMeshTransverseRebarBarType == null)
            yield break;
        // Bottom types are required only when two meshes are configured; a single mesh ignores
        // them.
        if (rd.BackgroundMeshCount == 2 && (bottomMeshLongitudinalRebarBarType == null || bottomMeshTransverseRebarBarType == null))
            yield break;

        // Settings are stored in millimetres and converted to feet, Revit's internal length unit.
        double endCover = rd.RebarsEndCover.MmToFt();
        double topCover = rd.TopSlabRebarCover.MmToFt();
        double bottomCover = rd.BottomSlabRebarCover.MmToFt();

        /* Cover */
        var topMeshTopCover = rd.GetTopCoverForBackgroundReinforcementFt();
        // Helpers on the settings object provide the top cover and the diameter correction used
        // when covers are applied directly to meshes.
        var topDiametersDifference = rd.GetTopDiametersDifferenceFt();

        // The indent is reduced by half the bar's model diameter; for example a 50 mm indent with
        // a 12 mm bar gives 50 - 6 = 44 mm, expressed in feet.
        var topMeshLongIndent = rd.BackgroundTopMeshLongitudinalIndent.MmToFt()
                                  - rd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt.GetHalf();
        var topMeshTransIndent = rd.BackgroundTopMeshTransverseIndent.MmToFt() -
                                 rd.BackgroundTopMeshTransverseWorkingRebarBarType.ModelDiameterFt.GetHalf();

        // The bottom mesh uses the same cover and indent calculations as the top mesh, with its
        // own settings.
        var bottomMeshBottomCover = rd.GetBottomCoverForBackgroundReinforcementFt();
        var bottomDiametersDifference = rd.GetBottomDiametersDifferenceFt();

        var bottomMeshLongIndent = rd.BackgroundBottomMeshLongitudinalIndent.MmToFt() -
                                  rd.BackgroundBottomMeshLongitudinalWorkingRebarBarType.ModelDiameterFt.GetHalf();
        var bottomMeshTransIndent = rd.BackgroundBottomMeshTransverseIndent.MmToFt() -
                                   rd.BackgroundBottomMeshTransverseWorkingRebarBarType.ModelDiameterFt.GetHalf();

        // Bottom bar diameters are used to shift one bottom layer past the other, depending on the
        // mirrored orientation.
        var bottomMeshTransverseDiameter = rd.BackgroundBottomMeshTransverseWorkingRebarBarType.ModelDiameterFt;
        var bottomMeshLongitudinalDiameter = rd.BackgroundBottomMeshLongitudinalWorkingRebarBarType.ModelDiameterFt;

        // When only transverse bars exist and a single element holds all layers, both covers grow
        // by one longitudinal diameter, so the transverse bars keep the position they would have
        // with longitudinal bars present.
        if (rd.BackgroundCreate == BackgroundCreate.OnlyTransverse)
        {
            // Only the AllBackground layering is adjusted; the by-direction modes add the
            // longitudinal diameter in their own offsets below.
            if (rd.AreaReinforcementLayering == AreaReinforcementLayering.AllBackground)
            {
                topMeshTopCover += RebarUtils.GetDiameter(topMeshLongitudinalRebarBarType);
                bottomMeshBottomCover += RebarUtils.GetDiameter(bottomMeshLongitudinalRebarBarType);
            }
        }

        /* Create background  */
        var defaultAreaReinforcementTypeId = _doc!.GetDefaultElementTypeId(ElementTypeGroup.AreaReinforcementType);
        // Creation needs some valid area reinforcement type and bar type; when the document has no
        // default, one is created, and the caller later switches to the configured type.
        if (defaultAreaReinforcementTypeId == ElementId.InvalidElementId)
            defaultAreaReinforcementTypeId = AreaReinforcementType.CreateDefaultAreaReinforcementType(_doc);
        var defaultRebarBarTypeId = _doc.GetDefaultElementTypeId(ElementTypeGroup.RebarBarType);
        if (defaultRebarBarTypeId == ElementId.InvalidElementId)
            defaultRebarBarTypeId = RebarBarType.CreateDefaultRebarBarType(_doc);

        /* Top mesh */
        if (rd.AreaReinforcementLayering == AreaReinforcementLayering.ByDirections ||
            rd.AreaReinforcementLayering == AreaReinforcementLayering.ByDirectionsInMesh)
        {
            // The by-direction layerings create separate elements per direction for every top
            // outer boundary of the floor.
            foreach (var slabOuterBoundary in advancedFloor.Geometry!.TopOuterBoundaries)
            {
                List<Curve>? topLongitudinalReinforcementBoundary;
                List<Curve>? topTransverseReinforcementBoundary;
                // Boundaries without straight lines are offset as a whole loop instead of being
                // processed by GetAreaReinforcementBoundary.
                if (!slabOuterBoundary.HasLines)
                {
                    // Only SetToZero shifts the loop by the end cover, because the floor's own end
                    // cover is zeroed in that mode.
                    if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                        topLongitudinalReinforcementBoundary = CurveLoop.CreateViaOffset(
                                slabOuterBoundary.GetOriginCurveLoop(),
                                -endCover,
                                advancedFloor.Geometry.UpDirection)
                            .Select(c => c).ToList();
                    else
                    {
                        topLongitudinalReinforcementBoundary =
                            slabOuterBoundary.GetOriginCurveLoop().ToList();
                    }

                    // A copy is made so that the transverse boundary list is independent of the
                    // longitudinal one.
                    topTransverseReinforcementBoundary =
                        new List<Curve>(topLongitudinalReinforcementBoundary);
                }
                else
                {
                    // For loops with lines, each direction gets its own boundary: one offset by
                    // the end cover and the other by the direction's indent, swapped between
                    // longitudinal and transverse.
                    if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                    {
                        // Longitudinal boundary: end cover first and longitudinal indent second;
                        // the transverse call below passes them in the opposite order.
                        topLongitudinalReinforcementBoundary = pelleLia.Utils.GeometryUtils.GetAreaReinforcementBoundary(
                            slabOuterBoundary,
                            endCover,
                            topMeshLongIndent,
                            advancedFloor.Geometry.UpDirection);

                        // The transverse boundary swaps the two offsets compared with the
                        // longitudinal one.
                        topTransverseReinforcementBoundary = pelleLia.Utils.GeometryUtils.GetAreaReinforcementBoundary(
                            slabOuterBoundary,
                            topMeshTransIndent,
                            endCover,
                            advancedFloor.Geometry.UpDirection);
                    }
                    else
                    {
                        // Without SetToZero the end cover offset is 0, so only the indents move
                        // the boundary.
                        topLongitudinalReinforcementBoundary = pelleLia.Utils.GeometryUtils.GetAreaReinforcementBoundary(
                            slabOuterBoundary,
                            0,
                            topMeshLongIndent,
                            advancedFloor.Geometry.UpDirection);

                        topTransverseReinforcementBoundary = pelleLia.Utils.GeometryUtils.GetAreaReinforcementBoundary(
                            slabOuterBoundary,
                            topMeshTransIndent,
                            0,
                            advancedFloor.Geometry.UpDirection);
                    }
                }

                // An empty boundary aborts the whole floor with item e8; the caller records the
                // error and the transaction is rolled back, removing elements already created for
                // this floor.
                if (topLongitudinalReinforcementBoundary == null || !topLongitudinalReinforcementBoundary.Any() ||
                    topTransverseReinforcementBoundary == null || !topTransverseReinforcementBoundary.Any())
                    throw new InvalidOperationException(Language.GetItem("e8"));

                /* Create area reinforcements */
                var topLongitudinalAreaReinforcement = rd.BackgroundCreate == BackgroundCreate.OnlyTransverse
                    ? null
                    : AreaReinforcement.Create(_doc, advancedFloor.Floor,
                        topLongitudinalReinforcementBoundary, advancedFloor.LongitudinalDirection,
                        defaultAreaReinforcementTypeId, defaultRebarBarTypeId,
                        ElementId.InvalidElementId);
                // OnlyLongitudinal skips the transverse element and OnlyTransverse skips the
                // longitudinal one; both elements use LongitudinalDirection as their major
                // direction.
                var topTransverseAreaReinforcement = rd.BackgroundCreate == BackgroundCreate.OnlyLongitudinal
                    ? null
                    : AreaReinforcement.Create(_doc, advancedFloor.Floor,
                        topTransverseReinforcementBoundary, advancedFloor.LongitudinalDirection,
                        defaultAreaReinforcementTypeId, defaultRebarBarTypeId,
                        ElementId.InvalidElementId);

                // In this mode each element keeps exactly one layer, and bottom layers get their
                // own elements below; in the other branch each element carries its direction's top
                // and bottom layers.
                if (rd.AreaReinforcementLayering == AreaReinforcementLayering.ByDirectionsInMesh)
                {
                    if (topLongitudinalAreaReinforcement is not null)
                    {
                        // set parameters
                        topLongitudinalAreaReinforcement.SetAreaReinforcementGeneralParameters(
                            rd,
                            topMeshLongitudinalRebarBarType,
                            topMeshTransverseRebarBarType,
                            bottomMeshLongitudinalRebarBarType,
                            bottomMeshTransverseRebarBarType);
                        // The longitudinal top element keeps only its top major layer.
                        topLongitudinalAreaReinforcement.SetTopMinorDirection(false);
                        topLongitudinalAreaReinforcement.SetBottomMajorDirection(false);
                        topLongitudinalAreaReinforcement.SetBottomMinorDirection(false);
                        // SetToZero uses the mesh cover directly; otherwise the floor's top cover
                        // is subtracted, for example 30 mm mesh cover minus 20 mm floor cover
                        // gives a 10 mm additional offset.
                        if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                        {
                            topLongitudinalAreaReinforcement.SetAdditionalTopCoverOffset(topMeshTopCover);
                        }
                        else
                        {
                            // Applying covers directly to meshes adds the top diameter correction
                            // to the same offset.
                            if (rd.ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                                topLongitudinalAreaReinforcement.SetAdditionalTopCoverOffset(
                                    topMeshTopCover - topCover + topDiametersDifference);
                            else
                                topLongitudinalAreaReinforcement.SetAdditionalTopCoverOffset(
                                    topMeshTopCover - topCover);
                        }

                        // The tag marks the element for removal on later runs; one mesh uses the
                        // generic longitudinal parameters, two meshes the top-mesh specific set.
                        topLongitudinalAreaReinforcement.SetExtParameter(ReinType, BackgroundMesh);
                        // параметры армирования
                        if (rd.BackgroundMeshCount == 1)
                            rd.AreaReinforcementLongitudinalParameters?.ApplyToElement(
                                topLongitudinalAreaReinforcement, _resultService);
                        else
                            rd.BackgroundTopMeshLongitudinalByAreaReinforcementParameters?.ApplyToElement(
                                topLongitudinalAreaReinforcement, _resultService);
                        // Layer flags tell SetParametersToRebarInSystems which parameter set to
                        // apply to this element's bars.
                        yield return new AreaReinforcementInfo
                        {
                            AreaReinforcement = topLongitudinalAreaReinforcement,
                            AdvancedFloor = advancedFloor,
                            ReinforcementData = rd,
                            IsTop = true,
                            IsTransverse = false
                        };
                    }

                    // The transverse top element keeps only the top minor layer.
                    if (topTransverseAreaReinforcement is not null)
                    {
                        // set parameters
                        topTransverseAreaReinforcement.SetAreaReinforcementGeneralParameters(
                            rd,
                            topMeshLongitudinalRebarBarType,
                            topMeshTransverseRebarBarType,
                            bottomMeshLongitudinalRebarBarType,
                            bottomMeshTransverseRebarBarType);
                        // Top major and both bottom layers are switched off, leaving the top minor
                        // layer.
                        topTransverseAreaReinforcement.SetTopMajorDirection(false);
                        topTransverseAreaReinforcement.SetBottomMajorDirection(false);
                        topTransverseAreaReinforcement.SetBottomMinorDirection(false);
                        if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                        {
                            // The transverse layer lies under the longitudinal one, so its offset
                            // adds the longitudinal diameter; for example 30 mm plus a 12 mm bar
                            // gives 42 mm.
                            topTransverseAreaReinforcement.SetAdditionalTopCoverOffset(topMeshTopCover +
                                rd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt);
                        }
                        else
                        {
                            // The same addition of the longitudinal diameter applies in both
                            // non-zero cover cases, with the diameter correction added only when
                            // covers are applied directly.
                            if (rd.ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                                topTransverseAreaReinforcement.SetAdditionalTopCoverOffset(
                                    topMeshTopCover - topCover +
                                    rd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt +
                                    topDiametersDifference);
                            else
                                topTransverseAreaReinforcement.SetAdditionalTopCoverOffset(
                                    topMeshTopCover - topCover +
                                    rd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt);
                        }

                        // Tagged as background mesh like the longitudinal element, so both are
                        // removed together on later runs.
                        topTransverseAreaReinforcement.SetExtParameter(ReinType, BackgroundMesh);
                        // параметры армирования
                        if (rd.BackgroundMeshCount == 1)
                            rd.AreaReinforcementTransverseParameters?.ApplyToElement(topTransverseAreaReinforcement,
                                _resultService);
                        else
                            rd.BackgroundTopMeshTransverseByAreaReinforcementParameters?.ApplyToElement(
                                topTransverseAreaReinforcement, _resultService);
                        // Marked top and transverse, so its bars receive the top transverse
                        // parameter set.
                        yield return new AreaReinforcementInfo
                        {
                            AreaReinforcement = topTransverseAreaReinforcement,
                            AdvancedFloor = advancedFloor,
                            ReinforcementData = rd,
                            IsTop = true,
                            IsTransverse = true
                        };
                    }

                    // bottom mesh
                    if (rd.BackgroundMeshCount == 2)
                    {
                        // The bottom mesh gets its own longitudinal and transverse elements only
                        // in this one-layer-per-element mode.
                        List<Curve>? bottomLongitudinalReinforcementBoundary;
                        List<Curve>? bottomTransverseReinforcementBoundary;
                        // Unlike the top mesh, the bottom boundaries are offset by the end cover
                        // in every cover mode.
                        if (!slabOuterBoundary.HasLines)
                        {
                            // Loops without lines are offset inward by the end cover, and the
                            // transverse boundary reuses a copy of the same curves.
                            bottomLongitudinalReinforcementBoundary = CurveLoop.CreateViaOffset(
                                    slabOuterBoundary.GetOriginCurveLoop(),
                                    -endCover, 
                                    advancedFloor.Geometry.UpDirection)
                                .Select(c => c).ToList();
                            bottomTransverseReinforcementBoundary = new List<Curve>(bottomLongitudinalReinforcementBoundary);
                        }
                        else
                        {
                            // Offsets are swapped between directions in the same way as for the
                            // top mesh.
                            bottomLongitudinalReinforcementBoundary = pelleLia.Utils.GeometryUtils.GetAreaReinforcementBoundary(
                                slabOuterBoundary,
                                endCover,
                                bottomMeshLongIndent,
                                advancedFloor.Geometry.UpDirection);

                            bottomTransverseReinforcementBoundary = pelleLia.Utils.GeometryUtils.GetAreaReinforcementBoundary(
                                slabOuterBoundary,
                                bottomMeshTransIndent,
                                endCover,
                                advancedFloor.Geometry.UpDirection);
                        }
                        
                        // продольное
                        var bottomLongitudinalAreaReinforcement = AreaReinforcement.Create(
                            _doc, advancedFloor.Floor,
                            bottomLongitudinalReinforcementBoundary, advancedFloor.LongitudinalDirection,
                            defaultAreaReinforcementTypeId, defaultRebarBarTypeId,
                            ElementId.InvalidElementId);
                        
                        // поперечное
                        var bottomTransverseAreaReinforcement = AreaReinforcement.Create(
                            _doc, advancedFloor.Floor,
                            bottomTransverseReinforcementBoundary, advancedFloor.LongitudinalDirection,
                            defaultAreaReinforcementTypeId, defaultRebarBarTypeId,
                            ElementId.InvalidElementId);

                        // Creation can return null, in which case that layer is skipped and no
                        // info is yielded for it.
                        if (bottomLongitudinalAreaReinforcement is not null)
                        {
                            // set parameters
                            bottomLongitudinalAreaReinforcement.SetAreaReinforcementGeneralParameters(
                                rd,
                                topMeshLongitudinalRebarBarType,
                                topMeshTransverseRebarBarType,
                                bottomMeshLongitudinalRebarBarType,
                                bottomMeshTransverseRebarBarType);
                            // Only the bottom major layer remains on the longitudinal bottom
                            // element.
                            bottomLongitudinalAreaReinforcement.SetTopMajorDirection(false);
                            bottomLongitudinalAreaReinforcement.SetTopMinorDirection(false);
                            bottomLongitudinalAreaReinforcement.SetBottomMinorDirection(false);
                            // With the mirrored orientation the longitudinal bottom bars sit above
                            // the transverse ones, so the offset adds the transverse diameter; for
                            // example 25 mm cover plus a 10 mm bar gives 35 mm.
                            if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                            {
                                // The non-mirrored longitudinal bars sit at the mesh cover itself.
                                bottomLongitudinalAreaReinforcement.SetAdditionalBottomCoverOffset(
                                    rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                        ? bottomMeshBottomCover + bottomMeshTransverseDiameter
                                        : bottomMeshBottomCover);
                            }
                            else
                            {
                                // The floor's bottom cover is subtracted, and the diameter
                                // correction is added only when covers are applied directly to
                                // meshes.
                                if (rd.ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                                    bottomLongitudinalAreaReinforcement.SetAdditionalBottomCoverOffset(
                                        rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                            ? bottomMeshBottomCover - bottomCover + bottomMeshTransverseDiameter +
                                              bottomDiametersDifference
                                            : bottomMeshBottomCover - bottomCover + bottomDiametersDifference);
                                else
                                    bottomLongitudinalAreaReinforcement.SetAdditionalBottomCoverOffset(
                                        rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                            ? bottomMeshBottomCover - bottomCover + bottomMeshTransverseDiameter
                                            : bottomMeshBottomCover - bottomCover);
                            }

                            // The bottom mesh always uses its own bottom-mesh parameter sets in
                            // this branch.
                            bottomLongitudinalAreaReinforcement.SetExtParameter(ReinType, BackgroundMesh);
                            // параметры армирования
                            rd.BackgroundBottomMeshLongitudinalByAreaReinforcementParameters?.ApplyToElement(
                                bottomLongitudinalAreaReinforcement, _resultService);
                            // Marked as bottom longitudinal for the later bar parameter step.
                            yield return new AreaReinforcementInfo
                            {
                                AreaReinforcement = bottomLongitudinalAreaReinforcement,
                                AdvancedFloor = advancedFloor,
                                ReinforcementData = rd,
                                IsTop = false,
                                IsTransverse = false
                            };
                        }

                        // The transverse bottom element mirrors the logic of the longitudinal one
                        // with the roles reversed.
                        if (bottomTransverseAreaReinforcement is not null)
                        {
                            // set parameters
                            bottomTransverseAreaReinforcement.SetAreaReinforcementGeneralParameters(
                                rd,
                                topMeshLongitudinalRebarBarType,
                                topMeshTransverseRebarBarType,
                                bottomMeshLongitudinalRebarBarType,
                                bottomMeshTransverseRebarBarType);
                            // Only the bottom minor layer remains.
                            bottomTransverseAreaReinforcement.SetTopMajorDirection(false);
                            bottomTransverseAreaReinforcement.SetTopMinorDirection(false);
                            bottomTransverseAreaReinforcement.SetBottomMajorDirection(false);
                            if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                            {
                                // Mirrored puts the transverse bars at the mesh cover; otherwise
                                // they sit above the longitudinal bars and add their diameter.
                                bottomTransverseAreaReinforcement.SetAdditionalBottomCoverOffset(
                                    rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                        ? bottomMeshBottomCover
                                        : bottomMeshBottomCover + bottomMeshLongitudinalDiameter);
                            }
                            else
                            {
                                if (rd.ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                                    bottomTransverseAreaReinforcement.SetAdditionalBottomCoverOffset(
                                        rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                            ? bottomMeshBottomCover - bottomCover + bottomDiametersDifference
                                            : bottomMeshBottomCover - bottomCover + bottomMeshLongitudinalDiameter +
                                              bottomDiametersDifference);
                                else
                                    bottomTransverseAreaReinforcement.SetAdditionalBottomCoverOffset(
                                        rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                            ? bottomMeshBottomCover - bottomCover
                                            : bottomMeshBottomCover - bottomCover + bottomMeshLongitudinalDiameter);
                            }

                            bottomTransverseAreaReinforcement.SetExtParameter(ReinType, BackgroundMesh);
                            // параметры армирования
                            rd.BackgroundBottomMeshTransverseByAreaReinforcementParameters?.ApplyToElement(
                                bottomTransverseAreaReinforcement, _resultService);
                            yield return new AreaReinforcementInfo
                            {
                                AreaReinforcement = bottomTransverseAreaReinforcement,
                                AdvancedFloor = advancedFloor,
                                ReinforcementData = rd,
                                IsTop = false,
                                IsTransverse = true
                            };
                        }
                    }
                }
                else
                {
                    // By directions: each element carries both the top and the bottom layer of its
                    // direction.
                    if (topLongitudinalAreaReinforcement is not null)
                    {
                        // set parameters
                        topLongitudinalAreaReinforcement.SetAreaReinforcementGeneralParameters(
                            rd,
                            topMeshLongitudinalRebarBarType,
                            topMeshTransverseRebarBarType,
                            bottomMeshLongitudinalRebarBarType,
                            bottomMeshTransverseRebarBarType);
                        // The longitudinal element keeps the top major and bottom major layers.
                        topLongitudinalAreaReinforcement.SetTopMinorDirection(false);
                        topLongitudinalAreaReinforcement.SetBottomMinorDirection(false);
                        // Top and bottom offsets are set together because this one element carries
                        // both layers.
                        if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                        {
                            topLongitudinalAreaReinforcement.SetAdditionalTopCoverOffset(topMeshTopCover);
                            // The bottom offset follows the same mirrored rule as in the one-layer
                            // mode.
                            topLongitudinalAreaReinforcement.SetAdditionalBottomCoverOffset(
                                rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                    ? bottomMeshBottomCover + bottomMeshTransverseDiameter
                                    : bottomMeshBottomCover);
                        }
                        else
                        {
                            // The direct-cover option adds both diameter corrections, one per
                            // face.
                            if (rd.ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                            {
                                topLongitudinalAreaReinforcement.SetAdditionalTopCoverOffset(
                                    topMeshTopCover - topCover + topDiametersDifference);
                                topLongitudinalAreaReinforcement.SetAdditionalBottomCoverOffset(
                                    rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                        ? bottomMeshBottomCover - bottomCover + bottomMeshTransverseDiameter +
                                          bottomDiametersDifference
                                        : bottomMeshBottomCover - bottomCover + bottomDiametersDifference);
                            }
                            else
                            {
                                topLongitudinalAreaReinforcement.SetAdditionalTopCoverOffset(
                                    topMeshTopCover - topCover);
                                topLongitudinalAreaReinforcement.SetAdditionalBottomCoverOffset(
                                    rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                        ? bottomMeshBottomCover - bottomCover + bottomMeshTransverseDiameter
                                        : bottomMeshBottomCover - bottomCover);
                            }
                        }

                        // Parameters here are the generic longitudinal set regardless of the mesh
                        // count.
                        topLongitudinalAreaReinforcement.SetExtParameter(ReinType, BackgroundMesh);
                        // параметры армирования
                        rd.AreaReinforcementLongitudinalParameters?.ApplyToElement(topLongitudinalAreaReinforcement,
                            _resultService);
                        yield return new AreaReinforcementInfo
                        {
                            AreaReinforcement = topLongitudinalAreaReinforcement,
                            AdvancedFloor = advancedFloor,
                            ReinforcementData = rd,
                            IsTop = true,
                            IsTransverse = false
                        };
                    }

                    // The transverse element keeps the top minor and bottom minor layers.
                    if (topTransverseAreaReinforcement is not null)
                    {
                        // set parameters
                        topTransverseAreaReinforcement.SetAreaReinforcementGeneralParameters(
                            rd,
                            topMeshLongitudinalRebarBarType,
                            topMeshTransverseRebarBarType,
                            bottomMeshLongitudinalRebarBarType,
                            bottomMeshTransverseRebarBarType);
                        // Both major layers are switched off.
                        topTransverseAreaReinforcement.SetTopMajorDirection(false);
                        topTransverseAreaReinforcement.SetBottomMajorDirection(false);
                        if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                        {
                            // The top transverse layer sits under the top longitudinal one and
                            // adds its diameter.
                            topTransverseAreaReinforcement.SetAdditionalTopCoverOffset(topMeshTopCover +
                                rd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt);
                            // In this branch the non-mirrored offset adds the transverse diameter.
                            topTransverseAreaReinforcement.SetAdditionalBottomCoverOffset(
                                rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                    ? bottomMeshBottomCover
                                    : bottomMeshBottomCover + bottomMeshTransverseDiameter);
                        }
                        else
                        {
                            if (rd.ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                            {
                                topTransverseAreaReinforcement.SetAdditionalTopCoverOffset(
                                    topMeshTopCover - topCover +
                                    rd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt +
                                    topDiametersDifference);
                                topTransverseAreaReinforcement.SetAdditionalBottomCoverOffset(
                                    rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                        ? bottomMeshBottomCover - bottomCover + bottomDiametersDifference
                                        : bottomMeshBottomCover - bottomCover + bottomMeshTransverseDiameter +
                                          bottomDiametersDifference);
                                
                            }
                            else
                            {
                                topTransverseAreaReinforcement.SetAdditionalTopCoverOffset(
                                    topMeshTopCover - topCover +
                                    rd.BackgroundTopMeshLongitudinalWorkingRebarBarType.ModelDiameterFt);
                                topTransverseAreaReinforcement.SetAdditionalBottomCoverOffset(
                                    rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored
                                        ? bottomMeshBottomCover - bottomCover
                                        : bottomMeshBottomCover - bottomCover + bottomMeshTransverseDiameter);
                            }
                        }

                        // The generic transverse parameter set is applied here, as for the
                        // longitudinal element.
                        topTransverseAreaReinforcement.SetExtParameter(ReinType, BackgroundMesh);
                        // параметры армирования
                        rd.AreaReinforcementTransverseParameters?.ApplyToElement(topTransverseAreaReinforcement,
                            _resultService);
                        yield return new AreaReinforcementInfo
                        {
                            AreaReinforcement = topTransverseAreaReinforcement,
                            AdvancedFloor = advancedFloor,
                            ReinforcementData = rd,
                            IsTop = true,
                            IsTransverse = true
                        };
                    }
                }
            }
        }
        else if (rd.AreaReinforcementLayering == AreaReinforcementLayering.ByMesh && rd.BackgroundMeshCount == 2)
        {
            // top
            foreach (var slabOuterBoundary in advancedFloor.Geometry!.TopOuterBoundaries)
            {
                // By mesh with two meshes: one element per top boundary carries both top layers,
                // and a second loop handles the bottom boundaries.
                CurveLoop reinforcementBoundary;
                // Top loops are offset by -endCover in SetToZero mode; the bottom loop below uses
                // +endCover.
                if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                    reinforcementBoundary = CurveLoop.CreateViaOffset(slabOuterBoundary.GetOriginCurveLoop(),
                        -endCover, advancedFloor.Geometry.UpDirection);
                else
                    reinforcementBoundary = slabOuterBoundary.GetOriginCurveLoop();

                // The top mesh element uses LongitudinalDirection as its major direction.
                var areaReinforcement = AreaReinforcement.Create(_doc, advancedFloor.Floor,
                    reinforcementBoundary.Select(c => c).ToList(), advancedFloor.LongitudinalDirection,
                    defaultAreaReinforcementTypeId, defaultRebarBarTypeId,
                    ElementId.InvalidElementId);
                // A failed creation skips this boundary and continues with the next one.
                if (areaReinforcement is null)
                    continue;
                // set parameters
                areaReinforcement.SetAreaReinforcementGeneralParameters(
                    rd,
                    topMeshLongitudinalRebarBarType,
                    topMeshTransverseRebarBarType,
                    bottomMeshLongitudinalRebarBarType,
                    bottomMeshTransverseRebarBarType);
                // Both bottom layers are switched off, so this element holds only the top mesh.
                areaReinforcement.SetBottomMajorDirection(false);
                areaReinforcement.SetBottomMinorDirection(false);
                if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                {
                    areaReinforcement.SetAdditionalTopCoverOffset(topMeshTopCover);
                    areaReinforcement.SetAdditionalBottomCoverOffset(bottomMeshBottomCover);
                }
                else
                {
                    if (rd.ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                    {
                        areaReinforcement.SetAdditionalTopCoverOffset(
                            topMeshTopCover - topCover + topDiametersDifference);
                        areaReinforcement.SetAdditionalBottomCoverOffset(
                            bottomMeshBottomCover - bottomCover + bottomDiametersDifference);
                    }
                    else
                    {
                        areaReinforcement.SetAdditionalTopCoverOffset(topMeshTopCover - topCover);
                        areaReinforcement.SetAdditionalBottomCoverOffset(bottomMeshBottomCover - bottomCover);
                    }
                }
                        
                // Tagged and parameterized with the top mesh set; IsTransverse stays false because
                // the bar parameter step decides by bar direction in this mode.
                areaReinforcement.SetExtParameter(ReinType, BackgroundMesh);
                // параметры армирования
                rd.BackgroundTopMeshAreaReinforcementParameters?.ApplyToElement(areaReinforcement, 
                    _resultService);
                // Marked top so the bar parameter step picks the top mesh sets.
                yield return new AreaReinforcementInfo
                {
                    AreaReinforcement = areaReinforcement,
                    AdvancedFloor = advancedFloor,
                    ReinforcementData = rd,
                    IsTop = true
                };
            }
            
            // bottom
            foreach (var slabOuterBoundary in advancedFloor.Geometry!.BottomOuterBoundaries)
            {
                // The bottom boundaries come from BottomOuterBoundaries rather than the top ones.
                CurveLoop reinforcementBoundary;
                // The positive offset here is the counterpart of the negative offset used for top
                // loops.
                if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                    reinforcementBoundary = CurveLoop.CreateViaOffset(slabOuterBoundary.GetOriginCurveLoop(),
                        endCover, advancedFloor.Geometry.UpDirection);
                else
                    reinforcementBoundary = slabOuterBoundary.GetOriginCurveLoop();

                // Mirrored bottom meshes use LongitudinalDirection as major direction; otherwise
                // TransverseDirection, which swaps the layer order of the bottom mesh.
                var areaReinforcement = AreaReinforcement.Create(_doc, advancedFloor.Floor,
                    reinforcementBoundary.Select(c => c).ToList(), 
                    rd.BottomMeshOrientation == BottomMeshOrientation.Mirrored 
                        ? advancedFloor.LongitudinalDirection : advancedFloor.TransverseDirection,
                    defaultAreaReinforcementTypeId, defaultRebarBarTypeId,
                    ElementId.InvalidElementId);
                // Null creation skips this boundary, like the top loop.
                if (areaReinforcement is null)
                    continue;
                // set parameters
                areaReinforcement.SetAreaReinforcementGeneralParameters(
                    rd, 
                    topMeshLongitudinalRebarBarType,
                    topMeshTransverseRebarBarType,
                    bottomMeshLongitudinalRebarBarType,
                    bottomMeshTransverseRebarBarType);
                // Both top layers are switched off, so this element holds only the bottom mesh.
                areaReinforcement.SetTopMajorDirection(false);
                areaReinforcement.SetTopMinorDirection(false);
                if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                {
                    areaReinforcement.SetAdditionalTopCoverOffset(topMeshTopCover);
                    areaReinforcement.SetAdditionalBottomCoverOffset(bottomMeshBottomCover);
                }
                else
                {
                    if (rd.ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                    {
                        areaReinforcement.SetAdditionalTopCoverOffset(
                            topMeshTopCover - topCover + topDiametersDifference);
                        areaReinforcement.SetAdditionalBottomCoverOffset(
                            bottomMeshBottomCover - bottomCover + bottomDiametersDifference);
                    }
                    else
                    {
                        areaReinforcement.SetAdditionalTopCoverOffset(topMeshTopCover - topCover);
                        areaReinforcement.SetAdditionalBottomCoverOffset(bottomMeshBottomCover - bottomCover);
                    }
                }
                        
                // Bottom elements get the bottom mesh parameter set.
                areaReinforcement.SetExtParameter(ReinType, BackgroundMesh);
                // параметры армирования
                rd.BackgroundBottomMeshAreaReinforcementParameters?.ApplyToElement(areaReinforcement, 
                    _resultService);
                yield return new AreaReinforcementInfo
                {
                    AreaReinforcement = areaReinforcement,
                    AdvancedFloor = advancedFloor,
                    ReinforcementData = rd,
                    IsTop = false
                };
            }
        }
        else
        {
            // Remaining cases, AllBackground or ByMesh with one mesh: one element per top boundary
            // carries all layers present.
            foreach (var slabOuterBoundary in advancedFloor.Geometry!.TopOuterBoundaries)
            {
                CurveLoop reinforcementBoundary;
                if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                    reinforcementBoundary = CurveLoop.CreateViaOffset(slabOuterBoundary.GetOriginCurveLoop(),
                        -endCover, advancedFloor.Geometry.UpDirection);
                else
                    reinforcementBoundary = slabOuterBoundary.GetOriginCurveLoop();

                // LongitudinalDirection is the major direction, as in the other top cases.
                var areaReinforcement = AreaReinforcement.Create(_doc, advancedFloor.Floor,
                    reinforcementBoundary.Select(c => c).ToList(), advancedFloor.LongitudinalDirection,
                    defaultAreaReinforcementTypeId, defaultRebarBarTypeId,
                    ElementId.InvalidElementId);
                if (areaReinforcement is null)
                    continue;
                // set parameters
                areaReinforcement.SetAreaReinforcementGeneralParameters(
                    rd,
                    topMeshLongitudinalRebarBarType,
                    topMeshTransverseRebarBarType,
                    bottomMeshLongitudinalRebarBarType,
                    bottomMeshTransverseRebarBarType);
                // With a single mesh both bottom layers are switched off; with two meshes all four
                // layers stay.
                if (rd.BackgroundMeshCount == 1)
                {
                    areaReinforcement.SetBottomMajorDirection(false);
                    areaReinforcement.SetBottomMinorDirection(false);
                }
                
                // Both offsets are set even when the bottom layers are switched off.
                if (rd.SlabEndCovers == CoverBehavior.SetToZero)
                {
                    areaReinforcement.SetAdditionalTopCoverOffset(topMeshTopCover);
                    areaReinforcement.SetAdditionalBottomCoverOffset(bottomMeshBottomCover);
                }
                else
                {
                    if (rd.ApplyTopAndBottomRebarCoverDirectlyToBackgroundMeshes)
                    {
                        areaReinforcement.SetAdditionalTopCoverOffset(
                            topMeshTopCover - topCover + topDiametersDifference);
                        areaReinforcement.SetAdditionalBottomCoverOffset(
                            bottomMeshBottomCover - bottomCover + bottomDiametersDifference);
                    }
                    else
                    {
                        areaReinforcement.SetAdditionalTopCoverOffset(topMeshTopCover - topCover);
                        areaReinforcement.SetAdditionalBottomCoverOffset(bottomMeshBottomCover - bottomCover);
                    }
                }
                        
                // ByMesh here means a single mesh, which uses the top mesh parameters;
                // AllBackground uses its own parameter set.
                areaReinforcement.SetExtParameter(ReinType, BackgroundMesh);
                // параметры армирования
                if (rd.AreaReinforcementLayering == AreaReinforcementLayering.ByMesh)
                    rd.BackgroundTopMeshAreaReinforcementParameters?.ApplyToElement(areaReinforcement, 
                        _resultService);
                else
                    rd.AllBackgroundAreaReinforcementParameters?.ApplyToElement(areaReinforcement, 
                        _resultService);
                // No layer flags are set; the bar parameter step sorts bars by height and
                // direction for this mode.
                yield return new AreaReinforcementInfo
                {
                    AreaReinforcement = areaReinforcement,
                    ReinforcementData = rd,
                    AdvancedFloor = advancedFloor
                };
            }
        }
    }

    /// <summary>
    /// Links a created area reinforcement to its floor, settings and layer, so
    /// SetParametersToRebarInSystems can pick the parameter set for each bar.
    /// </summary>
    private class AreaReinforcementInfo
    {
        public AreaReinforcement AreaReinforcement { get; set; } = null!;
        
        /// <summary>
        /// Set only for elements holding one direction; elements holding several directions leave
        /// it false.
        /// </summary>
        public bool IsTransverse { get; set; }
        
        /// <summary>
        /// Set for the by-direction and by-mesh layerings; the all-layers case leaves it false.
        /// </summary>
        public bool IsTop { get; set; }
        
        /// <summary>
        /// Assumed non-null when parameters are applied to bars; every creation path above sets it.
        /// </summary>
        public SlabReinforcementData? ReinforcementData { get; set; }
        public AdvancedFloor? AdvancedFloor { get; set; }
    }

    /// <summary>
    /// Applies parameter sets to the bars generated inside each area reinforcement, choosing the
    /// set by layering mode, layer flags, bar height and bar direction.
    /// </summary>
    private void SetParametersToRebarInSystems(IEnumerable<AreaReinforcementInfo> areaReinforcements)
    {
        // The whole loop runs under SafeExecute, so an exception stops the remaining elements but
        // does not escape into the reinforcement run.
        SafeExecute.Execute(() =>
        {
            foreach (var areaReinforcement in areaReinforcements)
            {
                // The layering mode is read from the settings stored with each element, so floors
                // with different modes can be processed in one call.
                var rd = areaReinforcement.ReinforcementData!; // short name
                var ar = areaReinforcement.AreaReinforcement;
                var af = areaReinforcement.AdvancedFloor;
                // Ids are resolved in the current document, and only RebarInSystem elements are
                // kept.
                var rebarsInSystems = ar.GetRebarInSystemIds()
                    .Select(_doc!.GetElement)
                    .OfType<RebarInSystem>()
                    .ToList();

                // One layer per element: all bars of the element receive the same set, chosen by
                // IsTop and IsTransverse.
                if (rd.AreaReinforcementLayering == AreaReinforcementLayering.ByDirectionsInMesh)
                {
                    foreach (var rebarInSystem in rebarsInSystems)
                    {
                        // Top versus bottom comes from the flags written during creation, not from
                        // bar geometry.
                        if (areaReinforcement.IsTop)
                        {
                            if (areaReinforcement.IsTransverse)
                            {
                                rd.BackgroundTopMeshTransverseByRebarParameters!
                                    .ApplyToElement(rebarInSystem, _resultService!);
                            }
                            else
                            {
                                rd.BackgroundTopMeshLongitudinalByRebarParameters!
                                    .ApplyToElement(rebarInSystem, _resultService!);
                            }
                        }
                        else
                        {
                            if (areaReinforcement.IsTransverse)
                            {
                                rd.BackgroundBottomMeshTransverseByRebarParameters!
                                    .ApplyToElement(rebarInSystem, _resultService!);
                            }
                            else
                            {
                                rd.BackgroundBottomMeshLongitudinalByRebarParameters!
                                    .ApplyToElement(rebarInSystem, _resultService!);
                            }
                        }
                    }
                }
                else if (rd.AreaReinforcementLayering == AreaReinforcementLayering.ByDirections)
                {
                    // Each bar's first centre-line curve is cast to Line, so every bar in the
                    // system must start with a straight segment.
                    var rebarsWithLine = rebarsInSystems
                        .Select(r => (RebarInSystem: r,
                            Line: (Line)r.GetCenterLineCurves().First())).ToList();
                    // Counts height groups; only the first, lowest group is treated as the bottom
                    // layer.
                    var counter = 0;
                    // Heights are rounded to one decimal foot, so bars at Z 0.08 and 0.12 share
                    // key 0.1 while a bar at 0.65 falls into 0.7; ascending order puts the bottom
                    // first.
                    foreach (var byZ in rebarsWithLine.GroupBy(t => 
                                 Math.Round(t.Line.Origin.Z, 1)).OrderBy(g => g.Key))
                    {
                        foreach (var tuple in byZ)
                        {
                            var rebarInSystem = tuple.RebarInSystem;
                            // Lowest group gets the bottom set of the element's direction; every
                            // higher group gets the top set.
                            if (counter == 0)
                            {
                                if (areaReinforcement.IsTransverse)
                                {
                                    rd.BackgroundBottomMeshTransverseByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                                else
                                {
                                    rd.BackgroundBottomMeshLongitudinalByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                            }
                            else
                            {
                                if (areaReinforcement.IsTransverse)
                                {
                                    rd.BackgroundTopMeshTransverseByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                                else
                                {
                                    rd.BackgroundTopMeshLongitudinalByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                            }
                        }

                        // Incremented once per height group, not per bar.
                        counter++;
                    }
                }
                else if (rd.AreaReinforcementLayering == AreaReinforcementLayering.ByMesh &&
                         rd.BackgroundMeshCount == 2)
                {
                    // By mesh with two meshes: top or bottom is already known from the element,
                    // and each bar is classified by its direction.
                    var rebarsWithLine = rebarsInSystems
                        .Select(r => (RebarInSystem: r,
                            Line: (Line)r.GetCenterLineCurves().First())).ToList();
                    // The height grouping only orders processing here; no counter is used.
                    foreach (var byZ in rebarsWithLine.GroupBy(t => 
                                 Math.Round(t.Line.Origin.Z, 1)).OrderBy(g => g.Key))
                    {
                        foreach (var (rebarInSystem, line) in byZ)
                        {
                            if (areaReinforcement.IsTop)
                            {
                                // A bar parallel to TransverseDirection receives the longitudinal
                                // set, and any other bar the transverse set.
                                if (line.IsParallelTo(af!.TransverseDirection))
                                {
                                    rd.BackgroundTopMeshLongitudinalByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                                else
                                {
                                    rd.BackgroundTopMeshTransverseByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                            }
                            else
                            {
                                if (line.IsParallelTo(af!.TransverseDirection))
                                {
                                    rd.BackgroundBottomMeshLongitudinalByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                                else
                                {
                                    rd.BackgroundBottomMeshTransverseByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // AllBackground or a single mesh: the lowest height group receives bottom sets
                    // and the rest top sets, split by bar direction.
                    var rebarsWithLine = rebarsInSystems
                        .Select(r => (RebarInSystem: r,
                            Line: (Line)r.GetCenterLineCurves().First())).ToList();
                    // As in the by-direction case, only the first height group is counted as
                    // bottom.
                    var counter = 0;
                    foreach (var byZ in rebarsWithLine.GroupBy(t => 
                                 Math.Round(t.Line.Origin.Z, 1)).OrderBy(g => g.Key))
                    {
                        foreach (var (rebarInSystem, line) in byZ)
                        {
                            // The first group uses the bottom sets, later groups the top sets.
                            if (counter == 0)
                            {
                                // Same direction rule as the by-mesh case: parallel to
                                // TransverseDirection means the longitudinal set.
                                if (line.IsParallelTo(af!.TransverseDirection))
                                {
                                    rd.BackgroundBottomMeshLongitudinalByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                                else
                                {
                                    rd.BackgroundBottomMeshTransverseByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                            }
                            else
                            {
                                if (line.IsParallelTo(af!.TransverseDirection))
                                {
                                    rd.BackgroundTopMeshLongitudinalByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                                else
                                {
                                    rd.BackgroundTopMeshTransverseByRebarParameters!
                                        .ApplyToElement(rebarInSystem, _resultService!);
                                }
                            }
                        }

                        counter++;
                    }
                }
            }
        });
    }

    /// <summary>
    /// Creates each background layer as separate straight rebars from the help lines, skipping edge
    /// filler rods, which are created by CreateBackgroundReinforcementEdgeFillerRods.
    /// </summary>
    private void CreateBackgroundReinforcementAsIndividualRebars(AdvancedFloor advancedFloor)
    {
        var rd = advancedFloor.ReinforcementData; // short name

        // Despite its name, this flag controls the longitudinal bars in both meshes.
        var createTop = rd.BackgroundCreate
            is BackgroundCreate.LongitudinalAndTransverse
            or BackgroundCreate.OnlyLongitudinal;
        // Despite its name, this flag controls the transverse bars in both meshes.
        var createBottom = rd.BackgroundCreate
            is BackgroundCreate.LongitudinalAndTransverse
            or BackgroundCreate.OnlyTransverse;

        // Longitudinal top bars come from the top longitudinal help lines; TransverseDirection is
        // passed as the normal argument for them.
        if (createTop)
        {
            // Longitudinal in top mesh
            var rebarsData = ReinforcementCalculationService.GetDataForCreateBackgroundRebars(
                advancedFloor.Floor,
                advancedFloor.HelpLines!.BackgroundTopMeshLongitudinalLines.Where(l => !l.IsEdgeFillerRod),
                advancedFloor.TransverseDirection);
            // One rebar is created per data item returned by the calculation service.
            foreach (var rebarData in rebarsData)
            {
                // CreateRebar reports its own problems to the result service and returns null on
                // failure.
                var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                    rd.BackgroundTopMeshLongitudinalWorkingRebarBarType,
                    rebarData,
                    _resultService!, null, false);
                // Null results are skipped, so a failed bar receives neither tag nor parameters.
                if (r is not null)
                {
                    r.SetExtParameter(ReinType, BackgroundMesh);
                    rd.BackgroundTopMeshLongitudinalByRebarParameters?.ApplyToElement(r, _resultService!);
                }
            }
        }

        // Transverse top bars use LongitudinalDirection as the normal argument, the reverse of the
        // longitudinal bars.
        if (createBottom)
        {
            // Transverse in top mesh
            var rebarsData = ReinforcementCalculationService.GetDataForCreateBackgroundRebars(
                advancedFloor.Floor,
                advancedFloor.HelpLines!.BackgroundTopMeshTransverseLines.Where(l => !l.IsEdgeFillerRod),
                advancedFloor.LongitudinalDirection);
            foreach (var rebarData in rebarsData)
            {
                var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                    rd.BackgroundTopMeshTransverseWorkingRebarBarType,
                    rebarData,
                    _resultService!, null, false);
                if (r is not null)
                {
                    r.SetExtParameter(ReinType, BackgroundMesh);
                    rd.BackgroundTopMeshTransverseByRebarParameters?.ApplyToElement(r, _resultService!);
                }
            }
        }

        // Bottom mesh bars are created only with two meshes, using the same direction flags as the
        // top mesh.
        if (rd.BackgroundMeshCount == 2)
        {
            if (createTop)
            {
                // Longitudinal in bottom mesh
                var rebarsData = ReinforcementCalculationService.GetDataForCreateBackgroundRebars(
                    advancedFloor.Floor,
                    advancedFloor.HelpLines!.BackgroundBottomMeshLongitudinalLines.Where(l => !l.IsEdgeFillerRod),
                    advancedFloor.TransverseDirection);
                foreach (var rebarData in rebarsData)
                {
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                        rd.BackgroundBottomMeshLongitudinalWorkingRebarBarType,
                        rebarData,
                        _resultService!, null, false);
                    if (r is not null)
                    {
                        r.SetExtParameter(ReinType, BackgroundMesh);
                        rd.BackgroundBottomMeshLongitudinalByRebarParameters?.ApplyToElement(r, _resultService!);
                    }
                }
            }

            if (createBottom)
            {
                // Transverse in bottom mesh
                var rebarsData = ReinforcementCalculationService.GetDataForCreateBackgroundRebars(
                    advancedFloor.Floor,
                    advancedFloor.HelpLines!.BackgroundBottomMeshTransverseLines.Where(l => !l.IsEdgeFillerRod),
                    advancedFloor.LongitudinalDirection);
                foreach (var rebarData in rebarsData)
                {
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                        rd.BackgroundBottomMeshTransverseWorkingRebarBarType,
                        rebarData,
                        _resultService!, null, false);
                    if (r is not null)
                    {
                        r.SetExtParameter(ReinType, BackgroundMesh);
                        rd.BackgroundBottomMeshTransverseByRebarParameters?.ApplyToElement(r, _resultService!);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Creates one straight rebar per help line flagged as an edge filler rod, controlled
    /// separately for the top and bottom meshes.
    /// </summary>
    private void CreateBackgroundReinforcementEdgeFillerRods(AdvancedFloor advancedFloor)
    {
        var rd = advancedFloor.ReinforcementData; // short name

        // Same flags as for individual rebars: this one governs longitudinal fillers.
        var createTop = rd.BackgroundCreate
            is BackgroundCreate.LongitudinalAndTransverse
            or BackgroundCreate.OnlyLongitudinal;
        var createBottom = rd.BackgroundCreate
            is BackgroundCreate.LongitudinalAndTransverse
            or BackgroundCreate.OnlyTransverse;

        // Top fillers require the top filler option; bottom fillers additionally require two
        // meshes.
        if (rd.BackgroundTopMeshEdgeFillerRod)
        {
            if (createTop)
            {
                // Longitudinal in top mesh
                var lines = advancedFloor.HelpLines!.BackgroundTopMeshLongitudinalLines
                    .Where(l => l.IsEdgeFillerRod);
                foreach (var line in lines)
                {
                    // A one-curve sketch from the help line, with the same normal direction as the
                    // ordinary bars of that direction.
                    var rebarData = new RebarCreationData(
                        new List<Curve>(1) { line.Line! },
                        advancedFloor.TransverseDirection,
                        advancedFloor.Floor);
                    // Fillers use the same bar type as the ordinary bars of their layer.
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                        rd.BackgroundTopMeshLongitudinalWorkingRebarBarType,
                        rebarData,
                        _resultService!, null, false);
                    if (r is not null)
                    {
                        r.SetExtParameter(ReinType, BackgroundMesh);
                        rd.BackgroundTopMeshLongitudinalByRebarParameters?.ApplyToElement(r, _resultService!);
                    }
                }
            }

            if (createBottom)
            {
                // Transverse in top mesh
                var lines = advancedFloor.HelpLines!.BackgroundTopMeshTransverseLines
                    .Where(l => l.IsEdgeFillerRod);
                foreach (var line in lines)
                {
                    var rebarData = new RebarCreationData(
                        new List<Curve>(1) { line.Line! },
                        advancedFloor.LongitudinalDirection,
                        advancedFloor.Floor);
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                        rd.BackgroundTopMeshTransverseWorkingRebarBarType,
                        rebarData,
                        _resultService!, null, false);
                    if (r is not null)
                    {
                        r.SetExtParameter(ReinType, BackgroundMesh);
                        rd.BackgroundTopMeshTransverseByRebarParameters?.ApplyToElement(r, _resultService!);
                    }
                }
            }
        }

        // Bottom
        if (rd.BackgroundBottomMeshEdgeFillerRod && rd.BackgroundMeshCount == 2)
        {
            // Longitudinal bottom fillers follow the same pattern as the top ones.
            if (createTop)
            {
                // Longitudinal in bottom mesh
                var lines = advancedFloor.HelpLines!.BackgroundBottomMeshLongitudinalLines
                    .Where(l => l.IsEdgeFillerRod);
                foreach (var line in lines)
                {
                    var rebarData = new RebarCreationData(
                        new List<Curve>(1) { line.Line! },
                        advancedFloor.TransverseDirection, 
                        advancedFloor.Floor);
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                        rd.BackgroundBottomMeshLongitudinalWorkingRebarBarType,
                        rebarData,
                        _resultService!, null, false);
                    if (r is not null)
                    {
                        r.SetExtParameter(ReinType, BackgroundMesh);
                        // When the bottom mesh repeats the top, fillers take the top parameter
                        // set; otherwise the bottom one.
                        if (rd.BackgroundBottomMeshSameReinforcementAsTop)
                            rd.BackgroundTopMeshLongitudinalByRebarParameters?.ApplyToElement(r, 
                                _resultService!);
                        else
                            rd.BackgroundBottomMeshLongitudinalByRebarParameters?.ApplyToElement(r, 
                                _resultService!);
                    }
                }
            }

            if (createBottom)
            {
                // Transverse in bottom mesh
                var lines = advancedFloor.HelpLines!.BackgroundBottomMeshTransverseLines
                    .Where(l => l.IsEdgeFillerRod);
                foreach (var line in lines)
                {
                    var rebarData = new RebarCreationData(
                        new List<Curve>(1) { line.Line! },
                        advancedFloor.LongitudinalDirection,
                        advancedFloor.Floor);
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                        rd.BackgroundBottomMeshTransverseWorkingRebarBarType,
                        rebarData,
                        _resultService!, null, false);
                    if (r is not null)
                    {
                        r.SetExtParameter(ReinType, BackgroundMesh);
                        if (rd.BackgroundBottomMeshSameReinforcementAsTop)
                            rd.BackgroundTopMeshTransverseByRebarParameters?.ApplyToElement(r, 
                                _resultService!);
                        else
                            rd.BackgroundBottomMeshTransverseByRebarParameters?.ApplyToElement(r, 
                                _resultService!);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates U-shaped bars on the slab ends in one direction, from data calculated for the
    /// resolved bar type.
    /// </summary>
    private void CreateUShapedReinforcementOnSlabEnds(AdvancedFloor advancedFloor, bool longitudinal)
    {
        var rd = advancedFloor.ReinforcementData; // short name

        // The bar type is resolved for a U shape because the calculation needs it to size the
        // bars.
        var rebarBarType = longitudinal ? rd.LongitudinalUShapedOnEndsRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true) 
            : rd.TransverseUShapedOnEndsRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true);
        // The direction flag selects both the calculation method and, below, the bar type setting
        // and parameter set.
        var rebarData = longitudinal
            ? ReinforcementCalculationService.CalculateDataForLongitudinalUShapedRebarsOnSlabEnds(advancedFloor, rebarBarType)
            : ReinforcementCalculationService.CalculateDataForTransverseUShapedRebarsOnSlabEnds(advancedFloor, rebarBarType);
        
        // Items without a sketch are skipped before any rebar is created.
        foreach (var rebarDatum in rebarData.Where(d => d.Sketch != null))
        {
            var r = CreateRebarUtils.CreateRebar(RebarNamedShape.UShaped, 
                longitudinal ? rd.LongitudinalUShapedOnEndsRebarBarType : rd.TransverseUShapedOnEndsRebarBarType,
                rebarDatum, _resultService!, null, false);
            if (r is not null)
            {
                // The tag lets RemoveOldReinforcement delete these bars on later runs when ends
                // are enabled.
                r.SetExtParameter(ReinType, UShapedOnSlabEnds);
                if (longitudinal)
                    rd.LongitudinalUShapedOnEndsParameters?.ApplyToElement(r, _resultService!);
                else
                    rd.TransverseUShapedOnEndsParameters?.ApplyToElement(r, _resultService!);
            }
        }
    }

    /// <summary>
    /// Runs every enabled opening bar kind in a fixed order; only straight longitudinal and
    /// transverse bars return items for the later union step.
    /// </summary>
    private void CreateOpeningReinforcement(FloorOpening floorOpening, out List<UnionRebarItem> unionRebarItems)
    {
        // Always assigned, so the caller receives an empty list when no straight bars are enabled.
        unionRebarItems = new();
        var rd = floorOpening.ReinforcementData; // short name

        // Straight longitudinal bars first; their union items are appended to the out list.
        if (rd.CreateLongitudinalRebars)
            unionRebarItems.AddRange(CreateOpeningLongitudinalRebars(floorOpening));
        if (rd.CreateTransverseRebars)
            unionRebarItems.AddRange(CreateOpeningTransverseRebars(floorOpening));
        // Tied stirrups need the matching straight bars enabled, the stirrup option and the
        // feasibility flag, all three.
        if (rd.CreateLongitudinalRebars && rd.CreateLongTiedStirrups && rd.CanCreateLongTiedStirrups)
            CreateOpeningTiedStirrups(floorOpening, true);
        if (rd.CreateTransverseRebars && rd.CreateTransTiedStirrups && rd.CanCreateTransTiedStirrups)
            CreateOpeningTiedStirrups(floorOpening, false);
        // U-shaped and diagonal bars are created without union items.
        if (rd.CreateLongUShapedRebars)
            CreateOpeningLongUShapedRebars(floorOpening);
        if (rd.CreateTransUShapedRebars)
            CreateOpeningTransUShapedRebars(floorOpening);
        if (rd.CreateDiagonalRebars)
            CreateOpeningDiagonalRebars(floorOpening);
    }

    /// <summary>
    /// Creates straight longitudinal bars around an opening and returns one union item per created
    /// bar.
    /// </summary>
    private IEnumerable<UnionRebarItem> CreateOpeningLongitudinalRebars(FloorOpening floorOpening)
    {
        var unionRebarItems = new List<UnionRebarItem>();
        var fod = floorOpening.ReinforcementData; // short name
        // A null result from the calculation creates nothing and returns an empty list.
        var data = ReinforcementCalculationService.CalculateDataForOpeningLongitudinalRebars(floorOpening);
        if (data != null)
        {
            foreach (var d in data)
            {
                // Items with a null or empty sketch are skipped.
                if (d.Sketch != null && d.Sketch.Any())
                {
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                        fod.LongitudinalRebarBarType, d, _resultService!, null, false);
                    if (r is not null)
                    {
                        r.SetExtParameter(ReinType, FloorOpeningStraight);
                        // The literal "IsFromTopMesh" in ExtData selects the top parameter set;
                        // any other value selects the bottom set.
                        if (d.ExtData == "IsFromTopMesh")
                            fod.TopLongitudinalParameters?.ApplyToElement(r, _resultService!);
                        else
                            fod.BottomLongitudinalParameters?.ApplyToElement(r, _resultService!);
                        // The union item carries the same parameter set as the bar plus the tag
                        // name and value, so the union service can match bars of the same kind.
                        unionRebarItems.Add(new UnionRebarItem(r,
                            d.ExtData == "IsFromTopMesh" ? fod.TopLongitudinalParameters : fod.BottomLongitudinalParameters,
                            new List<string>(1) { ReinType }, 
                            new List<string>(1) { FloorOpeningStraight }));
                    }
                }
            }
        }

        return unionRebarItems;
    }

    /// <summary>
    /// Same flow as the longitudinal version, using the transverse bar type and parameter sets.
    /// </summary>
    private IEnumerable<UnionRebarItem> CreateOpeningTransverseRebars(FloorOpening floorOpening)
    {
        var unionRebarItems = new List<UnionRebarItem>();
        var fod = floorOpening.ReinforcementData; // short name
        var data = ReinforcementCalculationService.CalculateDataForOpeningTransverseRebars(floorOpening);
        if (data != null)
        {
            foreach (var d in data)
            {
                if (d.Sketch != null && d.Sketch.Any())
                {
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                        fod.TransverseRebarBarType, d, _resultService!, null, false);
                    if (r is not null)
                    {
                        r.SetExtParameter(ReinType, FloorOpeningStraight);
                        // The same ExtData marker chooses between top and bottom transverse
                        // parameters.
                        if (d.ExtData == "IsFromTopMesh")
                            fod.TopTransverseParameters?.ApplyToElement(r, _resultService!);
                        else
                            fod.BottomTransverseParameters?.ApplyToElement(r, _resultService!);
                        // Union items keep the straight-bar tag, so transverse and longitudinal
                        // opening bars share one tag value.
                        unionRebarItems.Add(new UnionRebarItem(r,
                            d.ExtData == "IsFromTopMesh" ? fod.TopTransverseParameters : fod.BottomTransverseParameters,
                            new List<string>(1) { ReinType }, new List<string>(1) { FloorOpeningStraight }));
                    }
                }
            }
        }

        return unionRebarItems;
    }
    
    /// <summary>
    /// Creates closed stirrups around an opening in one direction; errors are caught here, so the
    /// other bar kinds of the opening still get created.
    /// </summary>
    private void CreateOpeningTiedStirrups(FloorOpening floorOpening, bool longitudinal)
    {
        var fod = floorOpening.ReinforcementData; // short name
        // The bar type is resolved for a girth shape; when it cannot be resolved, the method
        // returns without creating or reporting anything.
        var rebarBarType =
            longitudinal
                ? fod.LongTiedStirrupsRebarBarType.GetRebarBarType(RebarNamedShape.Girth, true) 
                : fod.TransTiedStirrupsRebarBarType.GetRebarBarType(RebarNamedShape.Girth, true);
        // Early return leaves the opening without stirrups but continues the rest of the opening's
        // bars.
        if (rebarBarType == null)
            return;
        // Exceptions are converted into a result entry instead of aborting the opening's
        // transaction.
        try
        {
            // The direction flag selects the stirrup calculation for longitudinal or transverse
            // bars.
            var data = ReinforcementCalculationService.CalculateDataForOpeningTiedStirrups(floorOpening, longitudinal);
            if (data != null)
            {
                foreach (var d in data)
                {
                    if (d.Sketch != null && d.Sketch.Any())
                    {
                        var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Girth,
                            longitudinal ? fod.LongTiedStirrupsRebarBarType : fod.TransTiedStirrupsRebarBarType, 
                            d, _resultService!, null, false);
                        if (r is not null)
                        {
                            r.SetExtParameter(ReinType, FloorOpeningTiedStirrups);
                            if (longitudinal)
                                fod.LongTiedStirrupsParameters?.ApplyToElement(r, _resultService!);
                            else
                                fod.TransTiedStirrupsParameters?.ApplyToElement(r, _resultService!);
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // The message is item re18 formatted with the floor id; it assumes the opening is
            // linked to its floor.
            _resultService!.Add(string.Format(Language.GetItem("re18"), floorOpening.AdvancedFloor!.Floor.Id) + " " +
                                exception.Message, 
                floorOpening.AdvancedFloor.Floor.Id.ToString(), ModPlusAPI.Enums.ResultItemType.Error);
        }
    }

    /// <summary>
    /// Creates U-shaped longitudinal bars at an opening; the resolved bar type is passed to the
    /// calculation.
    /// </summary>
    private void CreateOpeningLongUShapedRebars(FloorOpening floorOpening)
    {
        var rd = floorOpening.ReinforcementData;
        // Unlike the stirrups, a null bar type is not checked here and is handed to the
        // calculation as is.
        var rebarBarType = rd.LongUShapedRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true);
        // The calculation returns null or a list of items; null creates nothing.
        var data = ReinforcementCalculationService.CalculateDataForOpeningUShapedLongitudinalRebars(floorOpening, rebarBarType);

        if (data != null)
        {
            foreach (var d in data)
            {
                // Only items with a non-empty sketch become rebars.
                if (d.Sketch != null && d.Sketch.Any())
                {
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.UShaped, 
                        rd.LongUShapedRebarBarType, d, _resultService!, null, false);
                    if (r is not null)
                    {
                        r.SetExtParameter(ReinType, FloorOpeningUShaped);
                        rd.LongUShapedParameters?.ApplyToElement(r, _resultService!);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Transverse counterpart of the U-shaped longitudinal bars, with its own bar type and
    /// parameters.
    /// </summary>
    private void CreateOpeningTransUShapedRebars(FloorOpening floorOpening)
    {
        var rd = floorOpening.ReinforcementData;
        var rebarBarType = rd.TransUShapedRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true);
        // The resolved U-shaped bar type is passed to the transverse calculation.
        var data = ReinforcementCalculationService.CalculateDataForOpeningUShapedTransverseRebars(
            floorOpening, rebarBarType);

        if (data != null)
        {
            foreach (var d in data)
            {
                if (d.Sketch != null && d.Sketch.Any())
                {
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.UShaped, rd.TransUShapedRebarBarType, d, 
                        _resultService!, null, false);
                    if (r is not null)
                    {
                        r.SetExtParameter(ReinType, FloorOpeningUShaped);
                        rd.TransUShapedParameters?.ApplyToElement(r, _resultService!);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates straight diagonal bars at an opening from the calculated data.
    /// </summary>
    private void CreateOpeningDiagonalRebars(FloorOpening floorOpening)
    {
        var rd = floorOpening.ReinforcementData;
        // No bar type is resolved first; the diagonal calculation takes only the opening.
        var data = ReinforcementCalculationService.CalculateDataForOpeningDiagonalRebars(floorOpening);
        if (data != null)
        {
            foreach (var d in data)
            {
                if (d.Sketch != null && d.Sketch.Any())
                {
                    var r = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                        rd.DiagonalRebarBarType, d, _resultService!, null, false);
                    if (r is not null)
                    {
                        // All diagonal bars share one tag, so they are removed together with the
                        // other opening bars.
                        r.SetExtParameter(ReinType, FloorOpeningDiagonal);
                        rd.DiagonalParameters?.ApplyToElement(r, _resultService!);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts progress steps in the same order as Reinforcement increments pb; for one floor with
    /// background, both ends, two meshes and 3 selected valid openings, with additional
    /// reinforcement off, the total is 1 + 1 + 1 + 3 + 1 = 7.
    /// </summary>
    private static int GetProgressMaximum(IEnumerable<AdvancedFloor> advancedFloors)
    {
        var result = 0;
        foreach (var advancedFloor in advancedFloors)
        {
            var rd = advancedFloor.ReinforcementData;

            // основы
            if (Settings.Instance.CreateBackgroundReinforcement && rd.CreateBackgroundReinforcement)
            {
                // Background counts when both the global switch and the floor's own flag are on.
                result++;
            }

            // дополнительное
            if (Settings.Instance.CreateAdditionalReinforcement)
            {
                // Additional reinforcement counts one step per floor whenever the global switch is
                // on.
                result++;
            }

            // торцы
            if (Settings.Instance.CreateEndsReinforcement
                && rd.LongitudinalCreateUShapedOnEnds
                && rd.BackgroundMeshCount == 2)
            {
                // Longitudinal and transverse ends each count one step, only with two meshes.
                result++;
            }

            if (Settings.Instance.CreateEndsReinforcement
                && rd.TransverseCreateUShapedOnEnds
                && rd.BackgroundMeshCount == 2)
            {
                // Transverse ends count separately from the longitudinal ones.
                result++;
            }

            // отверстия
            if (Settings.Instance.CreateFramingHoles
                && rd.BackgroundMeshCount == 2
                && advancedFloor.Openings?.Any() == true)
            {
                // The same opening filter as in Reinforcement, so both sides count the same
                // openings.
                var selectedOpenings = advancedFloor.Openings
                    .Where(o => o.Selected && o.IsValidForCreateReinforcement).ToList();
                // Adds one step per selected valid opening, equal to selectedOpenings.Count.
                for (var i = 0; i < selectedOpenings.Count; i++)
                {
                    result++;
                }
            }
        }

        // The extra step matches the final pb increment after all floors are processed.
        result++;
        return result;
    }
    #endregion
}
