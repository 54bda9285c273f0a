/*
 * View model for the main window that keeps one comparison object for each open Revit document and
 * binds it, with the selected configuration, to the window's controls. The constructor subscribes
 * to Revit's view-activated event and runs the handler once. The handler takes the comparison for
 * the active document from the cache, keyed by the document's hash code, and the property setter
 * then refreshes every derived display property. The criterion checkbox properties read and write
 * the configuration's Criteria collection directly and switch each other on or off to keep
 * dependent criteria consistent. Commands pass wall picking, searching, selection and parameter
 * filling to the comparison object, and ApplyConfiguration re-links the saved parameter rows after
 * a wall is picked or the configuration changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Contexts;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Controls;
using ModPlusStyle.Controls;
using mprEqualCurtainWalls.Enum;
using mprEqualCurtainWalls.Model;
using mprEqualCurtainWalls.Service;
using mprEqualCurtainWalls.View;
using Element = Autodesk.Revit.DB.Element;

namespace mprEqualCurtainWalls.ViewModel
{
    /// <summary>
    /// View model для главного окна
    /// </summary>
    public class MainContext : ConfigurationsContext<Configuration>
    {
        /// <summary>
        /// Lives as long as this view model, so returning to a document brings back its earlier
        /// comparison with its picked wall and results instead of a fresh one.
        /// </summary>
        private readonly Cache _cache = new Cache();
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CurtainWallComparison _curtainWallComparison;

        /// <summary>
        /// View model для главного окна
        /// </summary>
        public MainContext(MainWindow mainWindow)
            : base(ModPlusConnector.Instance, mainWindow)
        {
            // The handler is removed in OnClosed; until then every view switch in Revit calls it.
            ModPlus.UiApplication.ViewActivated += OnRevitViewActivated;

            // Picking another configuration requires the parameter rows and checkbox states to be
            // checked again against it, but only once a source wall exists, because
            // ApplyConfiguration reads that comparison's parameters.
            PropertyChanged +=
                delegate (object _, System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "Configuration"
                        && CurtainWallComparison?.CurtainWall is not null)
                        ApplyConfiguration();
                };
            // Called with null event args to set the comparison for the document that is active
            // when the window opens; the handler never reads its arguments.
            OnRevitViewActivated(this, null);
        }

        /// <summary>
        /// Сравнение фасадных систем
        /// </summary>
        public CurtainWallComparison CurtainWallComparison
        {
            get => _curtainWallComparison;
            set
            {
                // Reference check, so getting the same cached instance back again raises no
                // notifications and does not re-apply the configuration.
                if (_curtainWallComparison == value)
                    return;
                _curtainWallComparison = value;
                // The null-forgiving operator means a null value would throw here; the cache only
                // returns non-null instances.
                if (IsConfigurationSelected && _curtainWallComparison!.CurtainWall is not null)
                    ApplyConfiguration();

                // Every display property below is computed from the comparison, so each must be
                // notified after a swap or the window would show the previous document's data.
                OnPropertyChanged(nameof(CurtainWallComparison));
                OnPropertyChanged(nameof(CurrentCurtainWall));
                OnPropertyChanged(nameof(FoundCurtainWallsAmountVisibility));
                OnPropertyChanged(nameof(FoundCurtainWallsAmount));
                OnPropertyChanged(nameof(FoundCurtainWalls));
                OnPropertyChanged(nameof(AvailableParameters));
                OnPropertyChanged(nameof(CanProceed));
            }
        }

        /// <summary>
        /// Исходная фасадная система
        /// </summary>
        public string? CurrentCurtainWall =>
            CurtainWallComparison?.CurtainWall is { } curtainWall
                ? $"{curtainWall.Name} ({curtainWall.Id})"
                : Language.GetItem("h4");

        /// <summary>
        /// Можно продолжить - выбрана фасадная система и сессия
        /// </summary>
        public bool CanProceed => CurtainWallComparison?.CurtainWall is not null && IsConfigurationSelected;


        /// <summary>
        /// Проверять тип на совпадение
        /// </summary>
        public bool IsCheckedCriterionType
        {
            // With no configuration selected, every criterion checkbox reads as unchecked.
            get => Configuration?.Criteria.Contains(Criterion.Type) ?? false;
            set
            {
                // Returning early when nothing changes is what ends the chains of setters below
                // that call each other, such as OverallSize and CurtainGrid setting one another.
                if (Configuration!.Criteria.Contains(Criterion.Type) == value) return;
                if (value && !Configuration!.Criteria.Contains(Criterion.Type)) Configuration.Criteria.Add(Criterion.Type);
                if (!value && Configuration!.Criteria.Contains(Criterion.Type)) Configuration.Criteria.Remove(Criterion.Type);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Проверять габаритные размеры
        /// </summary>
        public bool IsCheckedCriterionOverallSize
        {
            get => Configuration?.Criteria.Contains(Criterion.OverallSize) ?? false;
            set
            {
                if (Configuration!.Criteria.Contains(Criterion.OverallSize) == value) return;
                if (value && !Configuration!.Criteria.Contains(Criterion.OverallSize)) Configuration.Criteria.Add(Criterion.OverallSize);
                if (!value && Configuration!.Criteria.Contains(Criterion.OverallSize)) Configuration.Criteria.Remove(Criterion.OverallSize);
                // CurtainGrid depends on OverallSize, so clearing OverallSize also clears
                // CurtainGrid, and that in turn clears Mullions and Panels.
                if (!value) IsCheckedCriterionCurtainGrid = false;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Проверять образмеривание по осям
        /// </summary>
        public bool IsCheckedCriterionCurtainGrid
        {
            get => Configuration?.Criteria.Contains(Criterion.CurtainGrid) ?? false;
            set
            {
                if (Configuration!.Criteria.Contains(Criterion.CurtainGrid) == value) return;
                if (value && !Configuration!.Criteria.Contains(Criterion.CurtainGrid)) Configuration.Criteria.Add(Criterion.CurtainGrid);
                if (!value && Configuration!.Criteria.Contains(Criterion.CurtainGrid)) Configuration.Criteria.Remove(Criterion.CurtainGrid);

                // Dependencies run Mullions/Panels → CurtainGrid → OverallSize. Example: checking
                // Mullions adds it, sets CurtainGrid true, which adds CurtainGrid and sets
                // OverallSize true; each nested setter adds its criterion and stops at the early
                // return once its value already matches.
                if (value)
                {
                    IsCheckedCriterionOverallSize = true;
                }
                else
                {
                    IsCheckedCriterionMullions = false;
                    IsCheckedCriterionPanels = false;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Сравнивать типо-размер импостов из фасадных систем
        /// </summary>
        public bool IsCheckedCriterionMullions
        {
            get => Configuration?.Criteria.Contains(Criterion.Mullions) ?? false;
            set
            {
                if (Configuration!.Criteria.Contains(Criterion.Mullions) == value) return;
                if (value && !Configuration!.Criteria.Contains(Criterion.Mullions)) Configuration.Criteria.Add(Criterion.Mullions);
                if (!value && Configuration!.Criteria.Contains(Criterion.Mullions)) Configuration.Criteria.Remove(Criterion.Mullions);
                // Mullion comparison needs the grid criterion, and through it the overall size, so
                // both are switched on.
                if (value) IsCheckedCriterionCurtainGrid = true;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Сравнивать типо-размер панелей из фасадных систем
        /// </summary>
        public bool IsCheckedCriterionPanels
        {
            get => Configuration?.Criteria.Contains(Criterion.Panels) ?? false;
            set
            {
                if (Configuration!.Criteria.Contains(Criterion.Panels) == value) return;
                if (value && !Configuration!.Criteria.Contains(Criterion.Panels)) Configuration.Criteria.Add(Criterion.Panels);
                if (!value && Configuration!.Criteria.Contains(Criterion.Panels)) Configuration.Criteria.Remove(Criterion.Panels);
                // Same dependency as mullions: checking panels turns on CurtainGrid and
                // OverallSize.
                if (value) IsCheckedCriterionCurtainGrid = true;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Найденные схожие фасадные системы
        /// </summary>
        public IEnumerable<FoundCurtainWall>? FoundCurtainWalls => CurtainWallComparison?.EqualCurtainWalls?.ToList();

        /// <summary>
        /// Выбор фасадной системы
        /// </summary>
        public ICommand SelectCurtainWall => new RelayCommand(
            delegate
            {
                // The window is hidden so the user can pick an element in the Revit view, and it
                // is shown again whether the pick succeeded or not. The command is disabled while
                // the active graphical view is a schedule.
                ParentWindow.Hide();

                // Попытаться выбрать фасадную систему
                var result = CurtainWallComparison.SelectCurtainWall();
                // On a failed pick no configuration is applied and no notifications are raised.
                if (result)
                {
                    // Если выбор верный - применить значения настроек для выбранной фасадной системы
                    ApplyConfiguration();
                    OnPropertyChanged(nameof(CurrentCurtainWall));
                    OnPropertyChanged(nameof(CanProceed));
                    OnPropertyChanged(nameof(FoundCurtainWallsAmountVisibility));
                    OnPropertyChanged(nameof(FoundCurtainWalls));
                    OnPropertyChanged(nameof(FoundCurtainWallsAmount));
                    OnPropertyChanged(nameof(AvailableParameters));
                }

                ParentWindow.Show();
            },
            _ => !(ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView is ViewSchedule));

        /// <summary>
        /// Видимость числа найденных фасадных систем
        /// </summary>
        public bool FoundCurtainWallsAmountVisibility => CurtainWallComparison?.EqualCurtainWalls != null;

        /// <summary>
        /// Отображение числа найденных фасадных систем
        /// </summary>
        public string? FoundCurtainWallsAmount
        {
            get
            {
                // While EqualCurtainWalls is null, that is before any search for this comparison,
                // the text is null and FoundCurtainWallsAmountVisibility is false; an empty result
                // still shows the label with 0.
                if (CurtainWallComparison?.EqualCurtainWalls != null)
                {
                    return $"{Language.GetItem("h6")} {CurtainWallComparison.EqualCurtainWalls.Count}";
                }

                return null;
            }
        }

        /// <summary>
        /// Доступные для записи параметры
        /// </summary>
        public List<Parameter>? AvailableParameters => CurtainWallComparison?.ParameterService?.AvailableParameters;

        #region Сравнительный анализ

        /// <summary>
        /// Поиск схожих фасадных систем
        /// </summary>
        public ICommand FindEqualCurtainWalls => new RelayCommand<ButtonWithOptionsArgs>(args =>
        {
            SafeExecute.Execute(delegate
            {
                // ToList copies the criteria, so checkbox changes made after the search leave the
                // list held by the comparison unchanged.
                CurtainWallComparison.Criteria = Configuration.Criteria.ToList();
                // The options button's arguments and the configuration's wall filter are passed on
                // unchanged to the search.
                CurtainWallComparison.FindEqualCurtainWalls(args, Configuration.WallFilter);

                OnPropertyChanged(nameof(FoundCurtainWalls));
                OnPropertyChanged(nameof(FoundCurtainWallsAmountVisibility));
                OnPropertyChanged(nameof(FoundCurtainWallsAmount));
            });
        });

        /// <summary>
        /// Выбор всех найденных фасадных систем в модели
        /// </summary>
        public ICommand SelectCurtainWallsInModel => new RelayCommand(
            CurtainWallComparison.SelectCurtainWallsInModel, _ => CurtainWallComparison?.EqualCurtainWalls?.Count(w => w!.IsChecked) > 0);

        /// <summary>
        /// Копирование ID схожей фасадной системы в буфер
        /// </summary>
        public ICommand CopyIdToClipboardCommand => new RelayCommand<FoundCurtainWall>(
            item =>
                SafeExecute.Execute(delegate
                {
                    // Copies the wall's Id as text; on success a short notification appears at the
                    // bottom right, and on failure an error notification appears instead.
                    if (ClipboardUtils.CopyToClipboard(item.Wall.Id.ToString()))
                    {
                        ParentWindow.ShowNotification(Language.GetCommonItem("copied"), NotificationPosition.BottomRight, 1000);
                    }
                    else
                    {
                        ParentWindow.ShowNotification(Language.GetItem("copyError"), 2000, NotificationPosition.BottomRight, 1000);
                    }
                }));

        /// <summary>
        /// Отметить все найденные фасадные системы
        /// </summary>
        public ICommand CheckAllResultsCommand => new RelayCommand(
            delegate { CurtainWallComparison.EqualCurtainWalls.ForEach(item => { item.IsChecked = true; }); },
            _ => CurtainWallComparison?.EqualCurtainWalls?.Any() == true);

        /// <summary>
        /// Снять отметки со всех найденных фасадных систем
        /// </summary>
        public ICommand UncheckAllResultsCommand => new RelayCommand(
            delegate { CurtainWallComparison.EqualCurtainWalls.ForEach(item => { item.IsChecked = false; }); },
            _ => CurtainWallComparison?.EqualCurtainWalls?.Any() == true);
        #endregion

        #region Добавление параметров
        
        /// <summary>
        /// Добавить новую строку параметр-выражение
        /// </summary>
        public ICommand AddParameterPreparing => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // The new row starts on the first available parameter, or on null when no wall has
                // been picked or the list is empty.
                Configuration.ParameterPreparings.Add(new ParameterPreparing { SelectedParameter = AvailableParameters?.FirstOrDefault() });
            }));

        /// <summary>
        /// Удалить параметр из списка
        /// </summary>
        public ICommand DeleteParameterPreparing => new RelayCommand<ParameterPreparing>(
            parameterPreparing =>
            {
                // If the row is not in the collection, the collection is left unchanged.
                Configuration.ParameterPreparings.Remove(parameterPreparing);
            });
        
        /// <summary>
        /// Заполнить параметры
        /// </summary>
        public ICommand FillParameters => new RelayCommand(
            () => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                CurtainWallComparison.FillParameters(ParentWindow, Configuration.ParameterPreparings.ToList()))),
            _ =>
            Configuration?.ParameterPreparings?.Count(pp => pp.IsParameterSelected) > 0 &&
            CurtainWallComparison?.EqualCurtainWalls?.Count(w => w!.IsChecked) > 0);

        /// <summary>
        /// Re-links each saved parameter row to an entry in the current comparison's available
        /// parameters, then notifies every checkbox and CanProceed so the window matches the
        /// configuration. It reads ParameterService of the current comparison, so each caller in
        /// this class runs it only after a source wall has been picked.
        /// </summary>
        public void ApplyConfiguration()
        {
            // With no configuration selected, only the notifications run.
            if (Configuration is not null)
            {
                foreach (ParameterPreparing pp in Configuration.ParameterPreparings)
                    pp.FindParameter(CurtainWallComparison.ParameterService.AvailableParameters);
            }

            OnPropertyChanged(nameof(IsCheckedCriterionType));
            OnPropertyChanged(nameof(IsCheckedCriterionOverallSize));
            OnPropertyChanged(nameof(IsCheckedCriterionCurtainGrid));
            OnPropertyChanged(nameof(IsCheckedCriterionMullions));
            OnPropertyChanged(nameof(IsCheckedCriterionPanels));
            OnPropertyChanged(nameof(CanProceed));
        }
        #endregion

        #region Основные методы

        /// <summary>
        /// После фактической загрузки.
        /// </summary>
        public override void OnLoaded()
        {

        }

        /// <summary>
        /// Создание новой конфигурации.
        /// </summary>
        public override void PrepareConfiguration(Configuration configuration)
        {
            // Only null members are replaced, so a loaded configuration keeps its saved values,
            // while a new one starts with just the type criterion checked.
            configuration.Criteria ??= new System.Collections.ObjectModel.ObservableCollection<Criterion> { Criterion.Type };
            configuration.ParameterPreparings ??= new System.Collections.ObjectModel.ObservableCollection<ParameterPreparing>();
            configuration.WallFilter ??= new RenbeRia.Utils.ElementApplyFilter();
        }

        /// <summary>
        /// После загрузки конфигураций.
        /// </summary>
        public override void OnConfigurationsLoaded()
        {
        }

        /// <summary>
        /// Перед сохранением конфигурации.
        /// </summary>
        public override void OnConfigurationsSaving()
        {
        }

        /// <summary>
        /// При закрытии основного окна.
        /// </summary>
        public override void OnClosed()
        {
            // Undoes the subscription made in the constructor. The removal goes through
            // RenbeRiaEvent.Run, the same route FillParameters uses.
            RenbeRiaEvent.Run(() => ModPlus.UiApplication.ViewActivated -= OnRevitViewActivated);
        }

        private void OnRevitViewActivated(object? sender, ViewActivatedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                // Documents are told apart by GetHashCode. Switching views within the same
                // document keeps the current comparison. When the comparison is still null, the
                // lifted comparison of null with an int is unequal, so the first call always loads
                // from the cache.
                if (CurtainWallComparison?.Doc?.GetHashCode() != ModPlus.UiApplication.ActiveUIDocument.Document.GetHashCode())
                {
                    // Example: activating documents A, then B, then A again returns A's cached
                    // comparison with its found walls, and the setter refreshes the window.
                    CurtainWallComparison = _cache.GetCurtainWallComparison(ModPlus.UiApplication.ActiveUIDocument.Document.GetHashCode());
                }
            });
        }
        #endregion
    }
}
