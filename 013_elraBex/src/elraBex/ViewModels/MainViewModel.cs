/*
 * Drives the main reinforcement window for structural beams. The user's picked beams become
 * AdvancedBeam objects. Analysis initializes them and finds nearby walls, floors and columns in
 * the host and linked models. Grouping then sorts beams into BeamsGroups and their crossings into
 * IntersectionsGroups, each carrying reinforcement data the user can edit, copy, save or load.
 * Reinforcement removes old rebars and creates longitudinal, transverse and intersection rebars
 * inside one Revit transaction group. The expected order is selection, then Analysis, then
 * grouping, then Reinforcement; selection and Analysis both reset the later stages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using elraBex.Application;
using elraBex.Enums;
using elraBex.Models;
using elraBex.Models.ReinforcementAdvancedData;
using elraBex.Models.RelativeElements;
using elraBex.Models.TransverseShapes;
using elraBex.Revit;
using elraBex.Utils;
using elraBex.Views;
using Reinforcement.Common;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.Intersections;
using Reinforcement.Common.Services;
using Reinforcement.Common.Utils;
using DialogManager = ModPlusStyle.Controls.Dialogs.DialogManager;
using MessageBox = ModPlusAPI.Windows.MessageBox;
using TransverseShapeImageName = Reinforcement.Common.Models.TransverseShapes.TransverseShapeImageName;

namespace elraBex.ViewModels
{
    using Application = RenbeRia.ModPlus;

    /// <summary>
    ///     Главная модель представления
    /// </summary>
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Backs UseSymbolGeometry with a per-user config file. It is created in the parameterless
        /// constructor, which the window constructor chains to, so it is always set before any
        /// property is read.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;

        /// <summary>
        /// Window that owns this model. It is hidden and shown during picking, receives progress
        /// text and values, and is the owner of dialogs and result lists. It is unset when only the
        /// parameterless constructor runs, and every command that touches the window then cannot be
        /// used.
        /// </summary>
        private readonly MainWindow _parentWindow;
        /// <summary>
        /// Ids read once in the constructor from the active view's stored selection. Because the
        /// list is never refreshed afterwards, IsEnabledReselect keeps the same value for the life
        /// of the window.
        /// </summary>
        private readonly List<long> _previousSelectedBeamIds;
        /// <summary>
        /// Analysis may run only when a selection exists that has not been analyzed with the
        /// current settings.
        /// </summary>
        private bool _isEnableAnalysis;

        /// <summary>
        /// Becomes true only after a successful Analysis and is cleared again by any new selection.
        /// </summary>
        private bool _isEnableReinforcementCreation;

        private bool _savedPopupIsOpen;
        private BeamsGroup _selectedBeamsGroup;

        /// <summary>
        /// Cache for the crossings of the selected beams. Null means it must be rebuilt; selection
        /// and Analysis set it to null, and BeamsIntersections rebuilds it on the next read.
        /// </summary>
        private ObservableCollection<BeamsIntersection> _beamsIntersections;

        /// <summary>
        /// Starts at 1, the same value ClearProgressBar restores, so the bar never has a zero
        /// maximum.
        /// </summary>
        private double _progressMaximum = 1d;
        private bool _isEnabled = true;
        /// <summary>
        /// Collects messages from the current grouping or reinforcement run. GroupBeams,
        /// GroupIntersections and Reinforcement each replace it, and the rebar creation helpers
        /// write into whichever instance Reinforcement last set.
        /// </summary>
        private ResultService _resultService;

        /// <summary>
        /// Вывод уведомления о триальной версии
        /// 2022-03-03
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>
        /// Вывод уведомления, что триальная версия закончилась
        /// 2022-03-03
        /// </summary>
        public bool IsVisibleNoLicenseMessage { get; }

        /// <summary>
        /// Количество дней, оставшихся до конца пробного периода
        /// 2022-12-01
        /// </summary>
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        ///     Выбранные пользователем (по элементам cat = Structural Framing) балки в виде класса <see cref="AdvancedBeam" />
        /// </summary>
        public ObservableCollection<AdvancedBeam> SelectedAdvancedBeams { get; }

        /// <summary>
        ///     Проанализированные балки в виде класса <see cref="AdvancedBeam" />
        /// </summary>
        public ObservableCollection<AdvancedBeam> AnalyzedAdvancedBeams { get; }

        /// <summary>
        ///     Параметры анализируемых элементов (для выбора параметра при группировке)
        /// </summary>
        public ObservableCollection<string> BeamsParameters { get; } = new ObservableCollection<string>();

        /// <summary>
        ///     Группы, на которые разбиваются БАЛКИ все <see cref="AdvancedBeam" />
        /// </summary>
        public ObservableCollection<BeamsGroup> BeamsGroups { get; }

        /// <summary>
        /// Группы пересечений (<see cref="IntersectionsGroup"/>)
        /// 2021-06-15
        /// </summary>
        public ObservableCollection<IntersectionsGroup> IntersectionGroups { get; }

        /// <summary>
        /// Максимальное значение индикатора выполнения процесса
        /// </summary>
        public double ProgressMaximum
        {
            get => _progressMaximum;
            set
            {
                _progressMaximum = value;
                OnPropertyChanged(nameof(ProgressMaximum));
            }
        }

        /// <summary>
        /// Доступность элементов окна
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Доступность анализа
        /// </summary>
        public bool IsEnableAnalysis
        {
            get => _isEnableAnalysis;
            set
            {
                // Returning early on an equal value avoids raising PropertyChanged when nothing
                // changed; the same guard is used by the other flag properties below.
                if (value == _isEnableAnalysis)
                    return;
                _isEnableAnalysis = value;
                OnPropertyChanged(nameof(IsEnableAnalysis));
            }
        }

        /// <summary>
        /// Доступность создания армирования
        /// </summary>
        public bool IsEnableReinforcementCreation
        {
            get => _isEnableReinforcementCreation;
            set
            {
                if (value == _isEnableReinforcementCreation)
                    return;
                _isEnableReinforcementCreation = value;
                OnPropertyChanged(nameof(IsEnableReinforcementCreation));
            }
        }

        /// <summary>
        /// Открыто ли всплывающее уведомление о сохранении
        /// </summary>
        public bool SavedPopupIsOpen
        {
            get => _savedPopupIsOpen;
            set
            {
                if (_savedPopupIsOpen == value)
                    return;
                _savedPopupIsOpen = value;
                OnPropertyChanged(nameof(SavedPopupIsOpen));
            }
        }

        /// <summary>
        /// Использовать геометрию типоразмера
        /// </summary>
        public bool UseSymbolGeometry
        {
            // Read and written through the user config under the property's own name, with false
            // as the default when no value is stored yet.
            get => _userConfigFileUtils.GetValue(false, nameof(UseSymbolGeometry));
            set
            {
                // The config value is written first, so the next Analysis reads the new setting
                // through the getter.
                _userConfigFileUtils.SetValue(value, nameof(UseSymbolGeometry));
                OnPropertyChanged(nameof(UseSymbolGeometry));
                // Geometry settings change how beams are initialized, so an existing selection
                // must be analyzed again before it can be used.
                if (SelectedAdvancedBeams.Any())
                    IsEnableAnalysis = true;
            }
        }

        /// <summary>
        /// Выбранная группа балок
        /// </summary>
        public BeamsGroup SelectedBeamsGroup
        {
            get => _selectedBeamsGroup;
            set
            {
                // Uses Equals, so a group that compares equal to the current one does not raise a
                // change notification.
                if (Equals(value, _selectedBeamsGroup))
                    return;
                _selectedBeamsGroup = value;
                OnPropertyChanged(nameof(SelectedBeamsGroup));
            }
        }

        /// <summary>
        /// Доступность повторного выбора балок
        /// </summary>
        public bool IsEnabledReselect => _previousSelectedBeamIds != null && _previousSelectedBeamIds.Any();

        /// <inheritdoc />
        public MainViewModel()
        {
            // Only the config helper is created here; the collections and commands are built by
            // the window constructor.
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
        }

        /// <inheritdoc />
        public MainViewModel(MainWindow parentWindow) : this()
        {
            // Collections and commands are created here, which makes this the constructor the
            // window depends on.
            _parentWindow = parentWindow;

            SelectedAdvancedBeams = new ObservableCollection<AdvancedBeam>();
            AnalyzedAdvancedBeams = new ObservableCollection<AdvancedBeam>();
            BeamsGroups = new ObservableCollection<BeamsGroup>();
            IntersectionGroups = new ObservableCollection<IntersectionsGroup>();

            // These three commands are stored once; most other commands are built anew on each
            // read of their property.
            AnalysisCommand = new RelayCommand(Analysis);
            GroupBeamsCommand = new RelayCommand(GroupBeams);
            GroupIntersectionsCommand = new RelayCommand(GroupIntersections);

            // Materialized with ToList, so the saved ids are parsed a single time when the window
            // opens.
            _previousSelectedBeamIds = GetPreviousSelectedBeamIds().ToList();

            // License state is checked once. A bought function leaves both messages hidden and
            // TrialPeriodDaysLeft at 0; otherwise an active trial shows the remaining days and an
            // expired one shows the no-license message.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var days))
                {
                    TrialPeriodDaysLeft = days;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }

        /// <summary>
        /// Закрытие окна
        /// </summary>
        public ICommand OnClosedCommand
        {
            get
            {
                // The work is passed to Application.RevitEvent.Run, as is Reinforcement's Act;
                // these are the two places in this class that start transactions. SafeExecute
                // wraps the body so a failure while closing does not escape the command.
                return new RelayCommand(() => Application.RevitEvent.Run(() => SafeExecute.Execute(() =>
                {
                    var doc = Application.UiApplication.ActiveUIDocument?.Document;
                    if (doc == null)
                        return;

                    // Model lines are removed before anything is saved, and this happens even when
                    // there is nothing to save.
                    Command.RemoveModelLines();

                    // Сохраняем текущий выбор
                    var validIds = ElementUtils.GetValidElementIds(doc, SelectedAdvancedBeams);
                    // With no valid ids the method returns and the value stored on the view from
                    // an earlier session is left unchanged.
                    if (!validIds.Any())
                        return;

                    // Saved on the active graphical view; a missing view means nothing is stored.
                    var view = Application.UiApplication.ActiveUIDocument.ActiveGraphicalView;
                    if (view == null)
                        return;

                    // Writing the ext parameter changes the document, so it needs its own started
                    // and committed transaction.
                    using (var transaction = new Transaction(doc, Language.GetItem("srd")))
                    {
                        transaction.Start();
                        // Stored as ids joined by commas, for example "120345,120346", the format
                        // that GetPreviousSelectedBeamIds splits and parses.
                        view.SetExtParameter("PreviousSelectedBeams", string.Join(",", validIds));
                        transaction.Commit();
                    }
                })));
            }
        }

        /// <summary>
        ///     Добавление элемента в выбранные пользователем
        /// </summary>
        public ICommand PickBeamsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The window is hidden so the user can pick beams in the model, then shown
                    // again as modeless after picking ends or is cancelled.
                    _parentWindow.Hide();
                    ProcessBeamsSelection(ElementCollectorUtils.PickBeams);
                    Application.ShowModeless(_parentWindow);
                });
            }
        }

        /// <summary>
        ///     Добавление всех элементов из вида в выбранные пользователем
        /// </summary>
        public ICommand SelectAllBeamsInViewCommand
        {
            get
            {
                // Reuses ProcessBeamsSelection, which replaces the whole current selection with
                // every beam the collector returns for the active view.
                return new RelayCommand(() =>
                    ProcessBeamsSelection(ElementCollectorUtils.GetAllBeamsInView));
            }
        }

        /// <summary>
        ///     Добавление всех элементов из модели в выбранные пользователем
        /// </summary>
        public ICommand SelectAllBeamsInModelCommand
        {
            get
            {
                // Same path as the view command, but with every beam from the whole model.
                return new RelayCommand(() =>
                    ProcessBeamsSelection(ElementCollectorUtils.GetAllBeamsInModel));
            }
        }

        /// <summary>
        ///     Анализ <see cref="AdvancedBeam" />
        /// </summary>
        public ICommand AnalysisCommand { get; }

        /// <summary>
        /// Анализ и группировка балок и <see cref="BeamsIntersection"/>
        /// </summary>
        public ICommand FindAllGroupsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Beam groups are built before intersection groups; the intersection cache is
                    // built on demand by GroupIntersections.
                    GroupBeams();
                    GroupIntersections();
                });
            }
        }

        /// <summary>
        ///     Повторное добавление объектов (из предыдущего раза)
        /// </summary>
        public ICommand ReSelectBeamsCommand => new RelayCommand(ReSelectBeams);

        /// <summary>
        ///     Процесс разделения объектов по группам
        /// </summary>
        public ICommand GroupBeamsCommand { get; }

        /// <summary>
        /// Процесс выделения пересечений
        /// 2021-06-15
        /// </summary>
        public ICommand GroupIntersectionsCommand { get; }

        /// <summary>
        /// Выбор всех групп для балок
        /// </summary>
        public ICommand CheckAllGroupsOfBeamsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var beamsGroup in BeamsGroups)
                    {
                        // Sets every beam group as selected; Reinforcement then includes all of
                        // them.
                        beamsGroup.Selected = true;
                    }
                });
            }
        }

        /// <summary>
        /// Снятие выбора со всех групп для балок
        /// </summary>
        public ICommand UncheckAllGroupsOfBeamsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var beamsGroup in BeamsGroups)
                    {
                        beamsGroup.Selected = false;
                    }
                });
            }
        }

        /// <summary>
        /// Копирование данных армирования для выделенной группы балок в остальные группы
        /// </summary>
        public ICommand CopyBeamsReinforcementDataToSelectedGroupCommand
        {
            get
            {
                return new RelayCommand<BeamsGroup>(
                    o => SafeExecute.Execute(() =>
                    {
                        // Indexed loop over all beam groups; the source group o is excluded by
                        // reference in the test below.
                        for (var i = 0; i < BeamsGroups.Count; i++)
                        {
                            BeamsGroup beamsGroup = BeamsGroups[i];
                            // Selected is a nullable bool, so both true and null (a partly
                            // selected group) receive the copy; only explicit false is skipped.
                            if (beamsGroup.Selected != false && beamsGroup != o)
                            {
                                // The target's rebar position is unsubscribed before the data is
                                // overwritten, and CalculateAll(false) recomputes it from the
                                // copied data afterwards.
                                beamsGroup.ReinforcementData.WorkRebarsPosition.Unsubscribe();
                                beamsGroup.ReinforcementData.SetFrom(o.ReinforcementData, null);
                                beamsGroup.ReinforcementData.WorkRebarsPosition.CalculateAll(false);
                            }
                        }

                        // A localized confirmation is shown without awaiting it, after every
                        // target group has been updated.
                        DialogManager.ShowMessageAsync(
                            _parentWindow,
                            Language.GetItem(ModPlusConnector.Instance.Name, "m23"),
                            string.Empty);
                    }));
            }
        }

        /// <summary>
        /// Сохранение данных армирования балки в качестве настроек по умолчанию
        /// </summary>
        public ICommand SaveBeamsReinforcementDataAsDefault
        {
            get
            {
                return new RelayCommand<BeamsGroup>(o => SafeExecute.Execute(() =>
                {
                    // Stores the group's data as the default, which GroupBeams later loads for
                    // every new group through LoadDefault.
                    ReinforcementDataStorageService.SaveAsDefault(o.ReinforcementData);
                    // Opening the popup is the only feedback that the default was saved.
                    SavedPopupIsOpen = true;
                }));
            }
        }

        /// <summary>
        /// Сохранение данных армирования балки в файл
        /// </summary>
        public ICommand SaveBeamReinforcementDataToFileCommand
        {
            get
            {
                // Saving uses the window as dialog owner; exceptions are caught by SafeExecute.
                return new RelayCommand<BeamsGroup>(
                    o => SafeExecute.Execute(() => ReinforcementDataStorageService.Save(o.ReinforcementData, _parentWindow)));
            }
        }

        /// <summary>
        /// Загрузка данных для армирования балки из файла
        /// </summary>
        public ICommand LoadBeamReinforcementDataFromFileCommand
        {
            get
            {
                return new RelayCommand<BeamsGroup>(o => SafeExecute.Execute(
                    () => ReinforcementDataStorageService.Load<BeamReinforcementData>(_parentWindow,
                        beamReinforcementData =>
                        {
                            // Loaded data is applied only when the file yielded data and the group
                            // holds at least one beam; a cancelled dialog or empty group leaves
                            // the group unchanged.
                            if (beamReinforcementData != null && o.AdvancedBeams.Count > 0)
                                o.ReinforcementData.SetFrom(beamReinforcementData);
                        })));
            }
        }

        /// <summary>
        /// Выбрать все группы для работы с <see cref="IntersectionsGroup"/>
        /// </summary>
        public ICommand CheckAllGroupsOfIntersectionsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var intersectionGroup in IntersectionGroups)
                    {
                        intersectionGroup.Selected = true;
                    }
                });
            }
        }

        /// <summary>
        /// Снять выбор со всех групп для работы с <see cref="IntersectionsGroup"/>
        /// </summary>
        public ICommand UncheckAllGroupsOfIntersectionsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (var intersectionGroup in IntersectionGroups)
                    {
                        intersectionGroup.Selected = false;
                    }
                });
            }
        }

        /// <summary>
        /// Копирование данных армирования пересечений в остальные группы
        /// 2021-06-15
        /// </summary>
        public ICommand CopyIntersectionReinforcementDataToSelectedGroupCommand
        {
            get
            {
                return new RelayCommand<IntersectionsGroup>(intersectionsGroup =>
                    SafeExecute.Execute(() =>
                    {
                        // Every intersection group with Selected set receives the copy; the check
                        // is on Selected only.
                        foreach (var intersectionGroup in IntersectionGroups)
                        {
                            if (!intersectionGroup.Selected)
                                continue;

                            intersectionGroup.ReinforcementData.SetFrom(intersectionsGroup.ReinforcementData);
                        }

                        DialogManager.ShowMessageAsync(
                            _parentWindow,
                            Language.GetItem("m23"),
                            string.Empty);
                    }));
            }
        }

        /// <summary>
        /// Сохранение структуры армирования <see cref="IntersectionsGroup"/> по умоланию
        /// 2021-06-18
        /// </summary>
        public ICommand SaveIntersectionReinforcementDataAsDefault
        {
            get
            {
                return new RelayCommand<IntersectionsGroup>(
                    g => SafeExecute.Execute(() =>
                    {
                        // The cast to BeamsIntersectionReinforcementData picks the SaveAsDefault
                        // overload that GroupIntersections reads back through LoadDefault.
                        ReinforcementDataStorageService.SaveAsDefault((BeamsIntersectionReinforcementData)g.ReinforcementData);
                        SavedPopupIsOpen = true;
                    }));
            }
        }

        /// <summary>
        /// Сохранение структуры армирования <see cref="IntersectionsGroup"/> в файл
        /// 2021-06-18
        /// </summary>
        public ICommand SaveIntersectionReinforcementDataToFileCommand
        {
            get
            {
                return new RelayCommand<IntersectionsGroup>(o =>
                    ReinforcementDataStorageService.Save((BeamsIntersectionReinforcementData)o.ReinforcementData, _parentWindow));
            }
        }

        /// <summary>
        /// Загрузка структуры армирования <see cref="IntersectionsGroup"/>  из файла
        /// 2021-06-18
        /// </summary>
        public ICommand LoadIntersectionReinforcementDataFromFileCommand
        {
            get
            {
                return new RelayCommand<IntersectionsGroup>(o =>
                    ReinforcementDataStorageService.Load<BeamsIntersectionReinforcementData>(_parentWindow, 
                        data =>
                        {
                            // A null result, such as from a cancelled dialog, leaves the group's
                            // data unchanged.
                            if (data != null) 
                                o.ReinforcementData.SetFrom(data);
                        }));
            }
        }

        /// <summary>
        ///     Вывод параметров элементов в коллекцию параметров для выбора параметра группировки
        /// </summary>
        private void GetParametersFromAnalyzedBeams()
        {
            // The list is cleared first, so with no analyzed beams it stays empty.
            BeamsParameters.Clear();

            // Aggregate below throws on an empty sequence, and this return keeps it from running
            // on one.
            if (!AnalyzedAdvancedBeams.Any())
                return;

            var validLists = new List<List<string>>();

            foreach (var advancedBeam in AnalyzedAdvancedBeams)
            {
                var parametersList = new List<string>();
                // Collects the display names of every parameter of the beam instance.
                foreach (Parameter parameter in advancedBeam.Beam.Parameters)
                    parametersList.Add(parameter.Definition.Name);

                validLists.Add(parametersList);
            }

            // Each list is sorted so the shared names come out in alphabetical order, since
            // Intersect keeps the order of its first sequence.
            validLists.ForEach(pl => pl.Sort());
            // Folds the lists into their common names. Example: beam A has {Comments, Length,
            // Mark}, beam B has {Length, Mark}; the result is {Length, Mark}. Intersect also drops
            // repeated names, so a name appearing twice in one beam is listed once.
            var match = validLists.Aggregate((p1, p2) => p1.Intersect(p2).ToList());
            match.ForEach(p => BeamsParameters.Add(p));
        }

        /// <summary>
        /// Очистка индикатора выполнения процесса
        /// 2022-04-20
        /// </summary>
        private void ClearProgressBar()
        {
            // Resets maximum, value and text together; the window calls run at Render priority so
            // the bar redraws at once.
            ProgressMaximum = 1;
            _parentWindow.SetProgressValue(0, DispatcherPriority.Render);
            _parentWindow.SetProgressText(string.Empty, DispatcherPriority.Render);
        }

        /// <summary>
        /// Replaces the current selection with the elements returned by selectAction and resets
        /// every later stage. A null result keeps the old state; an empty list clears everything
        /// and leaves analysis disabled.
        /// </summary>
        private void ProcessBeamsSelection(Func<List<Element>> selectAction)
        {
            try
            {
                // Picking may throw Revit's OperationCanceledException when the user cancels; it
                // is caught below before anything is cleared, so the previous selection survives.
                var selection = selectAction.Invoke();

                if (selection != null)
                {
                    IsEnableAnalysis = false;
                    IsEnableReinforcementCreation = false;

                    // All derived collections are cleared together, because groups and analyzed
                    // beams built from an old selection would no longer match.
                    SelectedAdvancedBeams.Clear();
                    AnalyzedAdvancedBeams.Clear();
                    BeamsGroups.Clear();
                    IntersectionGroups.Clear();
                    // Setting the cache to null makes the next read of BeamsIntersections rebuild
                    // crossings from the new selection.
                    _beamsIntersections = null;

                    foreach (var beam in selection)
                    {
                        // Every returned element must be a FamilyInstance; any other element makes
                        // the cast throw, and the catch below shows it in the exception box. Each
                        // AdvancedBeam receives this model as a reference.
                        var aw = new AdvancedBeam((FamilyInstance)beam, this);
                        SelectedAdvancedBeams.Add(aw);
                    }

                    // Analysis is enabled only when at least one beam was added.
                    if (SelectedAdvancedBeams.Any())
                        IsEnableAnalysis = true;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // ignore
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Routes the stored ids through the same selection path as a fresh pick, so reselecting
        /// also resets analysis and groups.
        /// </summary>
        private void ReSelectBeams() => ProcessBeamsSelection(() => GetPreviousSelectedBeams().ToList());

        /// <summary>
        /// Lazily yields the stored ids that still resolve to FamilyInstance elements in the active
        /// document; deleted elements or other element types are skipped.
        /// </summary>
        private IEnumerable<Element> GetPreviousSelectedBeams()
        {
            var doc = Application.UiApplication.ActiveUIDocument.Document;
            foreach (var id in _previousSelectedBeamIds)
            {
                // ElementId is built from the stored long value.
                var element = doc.GetElement(new ElementId(id));
                if (element is FamilyInstance fi)
                {
                    yield return fi;
                }
            }
        }

        /// <summary>
        /// Получение сохраненных <see cref="ElementId"/> ранее выделенных элементов в виде
        /// </summary>
        /// <returns>Коллекция <see cref="ElementId"/> ранее выделенных элементов</returns>
        private IEnumerable<long> GetPreviousSelectedBeamIds()
        {
            // Reads from the document's active view; with no active view or no stored value the
            // sequence is empty.
            var view = Application.UiApplication.ActiveUIDocument.Document.ActiveView;
            if (view != null)
            {
                // Список ранее выделенных элементов
                var saved = view.GetExtParameter("PreviousSelectedBeams");
                if (string.IsNullOrEmpty(saved))
                    yield break;

                // Each comma-separated token is parsed on its own, and tokens that are not valid
                // longs are skipped without an error.
                foreach (var s in saved.Split(','))
                {
                    if (long.TryParse(s, out var id))
                        yield return id;
                }
            }
        }

        /// <summary>
        /// Анализ. Выделение элементов и их параметров
        /// </summary>
        private void Analysis()
        {
            // Rebuilds analysis from the current selection: caches are cleared, deleted beams are
            // dropped, each beam is initialized, the related walls, floors and columns are found,
            // and the shared parameter names are listed. On success it enables reinforcement and
            // disables analysis until something changes.
            try
            {
                IsEnabled = false;
                AnalyzedAdvancedBeams.Clear();
                BeamsGroups.Clear();
                IntersectionGroups.Clear();
                _beamsIntersections = null;

                // Очищаем закешированные данные
                RebarTypeService.Instance.ClearCache();
                // Rebar type and shape caches are cleared so type data left over from an earlier
                // analysis is not reused.
                RebarShapeSearchService.Instance.ClearCache();

                // Удаление несуществующих элементов
                RemoveNotExists();

                // Each beam's own analysis cache is cleared so TryToInitialize recomputes it with
                // the current UseSymbolGeometry setting.
                foreach (var selectedAdvancedBeam in SelectedAdvancedBeams)
                {
                    selectedAdvancedBeam.ClearAnalysisCache();
                }

                // Анализ
                ClearProgressBar();
                // The progress maximum is the beam count, and the value below runs from 1 to that
                // count.
                ProgressMaximum = SelectedAdvancedBeams.Count;
                var result = new ResultService();
                for (var index = 0; index < SelectedAdvancedBeams.Count; index++)
                {
                    _parentWindow.SetProgressText(
                        $"{Language.GetItem(ModPlusConnector.Instance.Name, "p1")} {index}/{SelectedAdvancedBeams.Count}",
                        DispatcherPriority.Render);
                    _parentWindow.SetProgressValue(index + 1, DispatcherPriority.Render);
                    AdvancedBeam item = SelectedAdvancedBeams[index];
                    // Only beams that initialize successfully are added to AnalyzedAdvancedBeams;
                    // failed ones remain selected but take no part in grouping.
                    if (item.TryToInitialize(UseSymbolGeometry, out var errorMessage))
                    {
                        AnalyzedAdvancedBeams.Add(item);
                    }
                    else
                    {
                        // A failure with no message is dropped silently; only failures that carry
                        // a message appear in the result list, keyed by the beam id.
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            result.Add(
                                Language.GetItem(ModPlusConnector.Instance.Name, "e2") + ": " + errorMessage,
                                item.Beam.Id.ToString(),
                                ResultItemType.Error);
                        }
                    }
                }

                // Поиск близлежащих объектов

                if (AnalyzedAdvancedBeams.Any())
                {
                    // Related walls, floors and columns are collected once for all analyzed beams
                    // and then passed to every beam's FindRelations.
                    var relativeWalls = GetRelativeWalls();
                    var relativeFloors = GetRelativeFloors();
                    var relativeColumns = GetRelativeColumns();

                    // A snapshot of the analyzed beams is passed as the beams each relation search
                    // may consider.
                    var allowedBeams = AnalyzedAdvancedBeams.ToList();
                    ClearProgressBar();
                    ProgressMaximum = AnalyzedAdvancedBeams.Count;
                    for (var index = 0; index < AnalyzedAdvancedBeams.Count; index++)
                    {
                        AdvancedBeam advancedBeam = AnalyzedAdvancedBeams[index];
                        _parentWindow.SetProgressText(
                            $"{Language.GetItem("p2")} {index}/{AnalyzedAdvancedBeams.Count}",
                            DispatcherPriority.Render);
                        _parentWindow.SetProgressValue(index + 1, DispatcherPriority.Render);
                        // Each beam searches the shared lists, so the relation results depend on
                        // the lists built above.
                        advancedBeam.Relations.FindRelations(relativeWalls, relativeColumns, relativeFloors, allowedBeams);
                    }
                }

                // Параметры
                GetParametersFromAnalyzedBeams();

                // Результат анализа
                result.Show(_parentWindow, Language.GetItem("e1"), "; ");

                // These flags are set only when no exception occurred; the finally block
                // re-enables the window either way.
                IsEnabled = true;
                IsEnableReinforcementCreation = true;
                IsEnableAnalysis = false;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
            finally
            {
                // Runs on success and failure alike, so the window is never left disabled with a
                // half-filled progress bar.
                IsEnabled = true;
                ClearProgressBar();
            }
        }

        /// <summary>
        /// Each read builds a new Lazy, but the collection itself is kept in _beamsIntersections,
        /// so every read returns the same collection until selection or Analysis resets the field
        /// to null.
        /// </summary>
        public Lazy<ObservableCollection<BeamsIntersection>> BeamsIntersections =>
            new Lazy<ObservableCollection<BeamsIntersection>>(() =>
            {
                // Built only on demand. GroupIntersections and the crossing helpers all reach the
                // data through this property.
                if (_beamsIntersections == null)
                    RetrieveIntersections();

                return _beamsIntersections;
            });

        /// <summary>
        /// Builds the crossing list in stages: collect per-beam crossings, drop pairs with
        /// identical element sets, drop crossings without a selected beam, merge nearby crossings
        /// that share elements, then initialize each result and update the beams' crossing state.
        /// </summary>
        private void RetrieveIntersections() => SafeExecute.Execute(() =>
        {
            // The field is set before any helper runs, because
            // RemoveMatchingBySameWallsIntersections and UnionIntersections read
            // BeamsIntersections.Value, which must return this collection rather than start
            // another rebuild.
            _beamsIntersections = new ObservableCollection<BeamsIntersection>();

            // The stopwatch is started but not read later in this method.
            var timer = Stopwatch.StartNew();
            // Ids of all selected beams; GetIntersections only accepts partners whose id is in
            // this list.
            var wallsIds = SelectedAdvancedBeams.Select(aw => aw.Id).ToList();
            foreach (var advancedBeam in SelectedAdvancedBeams)
            {
                var intersections = GetIntersections(advancedBeam, wallsIds);
                intersections.ForEach(_beamsIntersections.Add);
            }

            // Удаление пересечений с одинаковыми балками
            RemoveMatchingBySameWallsIntersections();

            // Удаление пересечений, элементы в которых не выделены
            for (var i = _beamsIntersections.Count - 1; i >= 0; i--)
            {
                // Runs backwards so that RemoveAt does not shift the entries still to be visited;
                // a crossing stays only if at least one of its AdvancedBeam elements is selected.
                if (!_beamsIntersections[i].Elements.OfType<AdvancedBeam>().Any(aw => aw.Selected))
                    _beamsIntersections.RemoveAt(i);
            }

            // Объединение пересечений с общими элементами
            UnionIntersections();

            // Polygon and type are computed after merging, because merging can add elements and
            // points that change both.
            foreach (var intersection in _beamsIntersections)
            {
                // The polygon is initialized before the type, in that order, for every remaining
                // crossing.
                intersection.InitializeIntersectionPolygon();
                intersection.InitializeIntersectionType();
            }

            // Определение участия элементов в пересечениях для обновления значка 
            foreach (var advancedBeam in SelectedAdvancedBeams)
            {
                // Runs last so each beam sees the final, merged crossing list.
                advancedBeam.DetermineWhetherBeamBelongsToIntersections();
            }
        });


        /// <summary>
        ///     Группировка элементов по сходству параметров
        /// </summary>
        private void GroupBeams()
        {
            // Puts each analyzed beam into the first existing group that matches it, or into a new
            // group seeded with the stored default reinforcement data. An error on one beam is
            // recorded and the loop goes on with the next.
            _resultService = new ResultService();
            try
            {
                IsEnabled = false;
                BeamsGroups.Clear();
                ClearProgressBar();

                // Удаление несуществующих элементов
                RemoveNotExists();

                ProgressMaximum = AnalyzedAdvancedBeams.Count;
                // The stored default is loaded once and the same instance is handed to every new
                // group created in this pass.
                var defaultReinforcementDataFromStorage =
                    ReinforcementDataStorageService.LoadDefault<BeamReinforcementData>(null);

                // Settings are read once before the loop, so all beams are grouped under the same
                // rules.
                var groupByLevel = Settings.Instance.BeamsGroupByLevel;
                var groupByParameter = Settings.Instance.BeamsGroupByParameter;

                for (var index = 0; index < AnalyzedAdvancedBeams.Count; index++)
                {
                    try
                    {
                        _parentWindow.SetProgressValue(index + 1, DispatcherPriority.Render);
                        var advancedBeam = AnalyzedAdvancedBeams[index];

                        // Null means no existing group matches, and a new group is created from
                        // this beam's geometry.
                        var allowableGroup = GetAllowableGroupForBeam(advancedBeam, groupByLevel, groupByParameter);
                        if (allowableGroup == null)
                        {
                            // The new group is added to BeamsGroups before the beam is added to
                            // it, so GetAllowableGroupForBeam can find it for later beams.
                            allowableGroup = new BeamsGroup(advancedBeam.Geometry, defaultReinforcementDataFromStorage);
                            BeamsGroups.Add(allowableGroup);
                        }

                        allowableGroup.AddBeam(advancedBeam);
                    }
                    catch (Exception exception)
                    {
                        // The error is keyed by the beam id, and the loop continues with the next
                        // beam.
                        _resultService.Add(
                            exception.Message,
                            AnalyzedAdvancedBeams[index].Beam.Id.ToString(),
                            ResultItemType.Error);
                    }
                }

                // The collected messages are shown once after the loop; an empty run shows nothing
                // that needs handling.
                _resultService.ShowByTime(_parentWindow);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
            finally
            {
                ClearProgressBar();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Группировка пересечений
        /// 2021 -06-15
        /// </summary>
        private void GroupIntersections()
        {
            // Groups the cached crossings in the same way as GroupBeams, with per-crossing errors
            // recorded and the loop continuing.
            _resultService = new ResultService();
            try
            {
                IsEnabled = false;
                IntersectionGroups.Clear();
                ClearProgressBar();

                // The first read of Value after a reset triggers RetrieveIntersections, so
                // building the crossings happens inside this grouping call.
                ProgressMaximum = BeamsIntersections.Value.Count;
                var defaultIntersectionReinforcementDataFromStorage =
                    ReinforcementDataStorageService.LoadDefault<BeamsIntersectionReinforcementData>(null);

                var groupByIntersectionType = Settings.Instance.IntersectionsGroupByIntersectionType;
                var groupByLevel = Settings.Instance.IntersectionsGroupByLevels;
                var groupByParameter = Settings.Instance.IntersectionsGroupByBeamParameter;

                // Value is read on each pass, but the cache returns the same collection, so the
                // count is stable during the loop.
                for (var index = 0; index < BeamsIntersections.Value.Count; index++)
                {
                    try
                    {
                        _parentWindow.SetProgressValue(index + 1, DispatcherPriority.Render);
                        var intersection = BeamsIntersections.Value[index];

                        // Matching may use the crossing type, its set of levels, and its grouping
                        // parameter values, each switched on by its own setting.
                        var allowableGroup = GetAllowableIntersectionGroup(intersection, groupByIntersectionType,
                            groupByLevel, groupByParameter);
                        if (allowableGroup == null)
                        {
                            allowableGroup = new IntersectionsGroup(defaultIntersectionReinforcementDataFromStorage);
                            IntersectionGroups.Add(allowableGroup);
                        }

                        allowableGroup.Add(intersection);
                    }
                    catch (Exception exception)
                    {
                        // The error is keyed by the ids of all elements in the crossing, joined by
                        // commas.
                        _resultService.Add(
                            exception.Message,
                            string.Join(",", BeamsIntersections.Value[index].Elements.Select(e => e.Id)),
                            ResultItemType.Error);
                    }
                }
                
                _resultService.ShowByTime(_parentWindow);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
            finally
            {
                ClearProgressBar();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the first group whose profile type and display size equal the beam's and, when
        /// the matching options are on, whose first beam has the same level and grouping parameter
        /// value; otherwise null.
        /// </summary>
        private BeamsGroup GetAllowableGroupForBeam(AdvancedBeam advancedBeam, bool groupByLevel, bool groupByParameter)
        {
            foreach (var beamsGroup in BeamsGroups)
            {
                if (beamsGroup.BeamProfileType != advancedBeam.Geometry.ProfileType)
                    continue;

                if (beamsGroup.DisplaySize != advancedBeam.Geometry.DisplaySize)
                    continue;

                // Comparison is made against the group's first beam only, since every beam in a
                // group passed the same checks when it was added.
                var firstBeam = beamsGroup.AdvancedBeams.FirstOrDefault();

                // A group with no beams has no first beam to compare with and is skipped.
                if (firstBeam == null)
                    continue;

                // Level is checked only when grouping by level is on; otherwise beams on different
                // levels can share a group.
                if (groupByLevel)
                {
                    if (firstBeam.Level != advancedBeam.Level)
                        continue;
                }

                if (groupByParameter)
                {
                    if (firstBeam.GroupParameterValue != advancedBeam.GroupParameterValue)
                        continue;
                }

                return beamsGroup;
            }

            return null;
        }

        /// <summary>
        /// Поиск группы для пересечения
        /// </summary>
        /// <param name="intersection">Пересечение <see cref="BeamsIntersection"/></param>
        /// <param name="groupByIntersectionType">Группировать по типу пересечения</param>
        /// <param name="groupByLevel">Группировать по уровням</param>
        /// <param name="groupByParameter">Группировать по параметру</param>
        /// <returns>Соответствующая группа <see cref="IntersectionsGroup"/> или null</returns>
        private IntersectionsGroup GetAllowableIntersectionGroup(
            BeamsIntersection intersection, 
            bool groupByIntersectionType,
            bool groupByLevel,
            bool groupByParameter)
        {
            // Groups are tried in order and the first one that passes every enabled check is
            // returned.
            foreach (var intersectionsGroup in IntersectionGroups)
            {
                var firstIntersection = (BeamsIntersection)intersectionsGroup.Intersections.FirstOrDefault();
                if (firstIntersection == null)
                    return null;
                
                if (groupByIntersectionType)
                {
                    if (firstIntersection.IntersectionType != intersection.IntersectionType)
                        continue;
                }

                if (groupByLevel)
                {
                    // Levels are compared as sets, so order and repeats do not matter: {"L1",
                    // "L2"} equals {"L2", "L1", "L2"}.
                    var firstItem = new HashSet<string>(firstIntersection.Levels);
                    var otherItem = new HashSet<string>(intersection.Levels);

                    if (!firstItem.SetEquals(otherItem))
                        continue;
                }

                if (groupByParameter)
                {
                    // Grouping parameter values are also compared as sets of strings.
                    var firstItem = new HashSet<string>(firstIntersection.ParametersForGrouping);
                    var otherItem = new HashSet<string>(intersection.ParametersForGrouping);

                    if (!firstItem.SetEquals(otherItem))
                        continue;
                }

                return intersectionsGroup;
            }

            return null;
        }

        /// <summary>
        /// Collects floors near each analyzed beam, first in the host document and then in every
        /// loaded link, wrapping each in a RelativeFloor and keeping only valid ones.
        /// </summary>
        private IList<RelativeFloor> GetRelativeFloors()
        {
            var relativeFloors = new List<RelativeFloor>();
            foreach (var advancedBeam in AnalyzedAdvancedBeams)
            {
                var collector = new FilteredElementCollector(Application.UiApplication.ActiveUIDocument.Document)
                    .WhereElementIsNotElementType();

                // The beam's outline limits the search through a bounding-box filter; an empty
                // outline adds no filter, so every floor in the document is checked.
                var outline = advancedBeam.Geometry.GetExtraOutline(null);
                if (!outline.IsEmpty)
                    collector = collector.WherePasses(new BoundingBoxIntersectsFilter(outline));

                // Floors from the host document get a null link instance.
                relativeFloors.AddRange(collector
                    .OfClass(typeof(Floor)).OfType<Floor>()
                    .Select(f => new RelativeFloor(f, null))
                    .Where(r => r.IsValid));

                // Each RevitLinkInstance in the host is visited; a link whose document is not
                // loaded returns null and is skipped.
                foreach (var instance in new FilteredElementCollector(Application.UiApplication.ActiveUIDocument.Document)
                             .OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>())
                {
                    var linkDocument = instance.GetLinkDocument();
                    if (linkDocument == null)
                        continue;

                    collector = new FilteredElementCollector(linkDocument).WhereElementIsNotElementType();

                    // The outline is computed with the link's total transform, so it can be tested
                    // against elements in the link document's coordinates.
                    outline = advancedBeam.Geometry.GetExtraOutline(instance.GetTotalTransform());
                    if (!outline.IsEmpty)
                        collector = collector.WherePasses(new BoundingBoxIntersectsFilter(outline));

                    relativeFloors.AddRange(collector
                        .OfClass(typeof(Floor)).OfType<Floor>()
                        .Select(f => new RelativeFloor(f, instance))
                        .Where(r => r.IsValid));
                }
            }

            return relativeFloors;
        }

        /// <summary>
        /// Same search as for floors, but for Wall elements, wrapped in RelativeWall.
        /// </summary>
        private IList<RelativeWall> GetRelativeWalls()
        {
            var relativeWalls = new List<RelativeWall>();
            foreach (var advancedBeam in AnalyzedAdvancedBeams)
            {
                var collector = new FilteredElementCollector(Application.UiApplication.ActiveUIDocument.Document)
                    .WhereElementIsNotElementType();

                var outline = advancedBeam.Geometry.GetExtraOutline(null);
                if (!outline.IsEmpty)
                    collector = collector.WherePasses(new BoundingBoxIntersectsFilter(outline));

                // Only walls whose wrapper reports IsValid are kept.
                relativeWalls.AddRange(collector
                    .OfClass(typeof(Wall)).OfType<Wall>()
                    .Select(w => new RelativeWall(w, null))
                    .Where(r => r.IsValid));

                foreach (var instance in new FilteredElementCollector(Application.UiApplication.ActiveUIDocument.Document)
                             .OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>())
                {
                    var linkDocument = instance.GetLinkDocument();
                    if (linkDocument == null)
                        continue;

                    collector = new FilteredElementCollector(linkDocument).WhereElementIsNotElementType();

                    outline = advancedBeam.Geometry.GetExtraOutline(instance.GetTotalTransform());
                    if (!outline.IsEmpty)
                        collector = collector.WherePasses(new BoundingBoxIntersectsFilter(outline));

                    relativeWalls.AddRange(collector
                        .OfClass(typeof(Wall)).OfType<Wall>()
                        .Select(w => new RelativeWall(w, instance))
                        .Where(r => r.IsValid));
                }
            }

            return relativeWalls;
        }

        /// <summary>
        /// Same search again for structural columns: category OST_StructuralColumns and class
        /// FamilyInstance are both required.
        /// </summary>
        private IList<RelativeColumn> GetRelativeColumns()
        {
            var relativeColumns = new List<RelativeColumn>();

            foreach (var advancedBeam in AnalyzedAdvancedBeams)
            {
                var collector = new FilteredElementCollector(Application.UiApplication.ActiveUIDocument.Document)
                    .WhereElementIsNotElementType();

                var outline = advancedBeam.Geometry.GetExtraOutline(null);
                if (!outline.IsEmpty)
                    collector = collector.WherePasses(new BoundingBoxIntersectsFilter(outline));

                // The category filter excludes family instances that are not structural columns,
                // such as other beams.
                relativeColumns.AddRange(collector
                    .OfCategory(BuiltInCategory.OST_StructuralColumns)
                    .OfClass(typeof(FamilyInstance)).OfType<FamilyInstance>()
                    .Select(c => new RelativeColumn(c, null))
                    .Where(r => r.IsValid));

                foreach (var instance in new FilteredElementCollector(Application.UiApplication.ActiveUIDocument.Document)
                             .OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>())
                {
                    var linkDocument = instance.GetLinkDocument();
                    if (linkDocument == null)
                        continue;

                    collector = new FilteredElementCollector(linkDocument).WhereElementIsNotElementType();

                    outline = advancedBeam.Geometry.GetExtraOutline(instance.GetTotalTransform());
                    if (!outline.IsEmpty)
                        collector = collector.WherePasses(new BoundingBoxIntersectsFilter(outline));

                    relativeColumns.AddRange(collector
                        .OfCategory(BuiltInCategory.OST_StructuralColumns)
                        .OfClass(typeof(FamilyInstance)).OfType<FamilyInstance>()
                        .Select(c => new RelativeColumn(c, instance))
                        .Where(r => r.IsValid));
                }
            }

            return relativeColumns;
        }

        /// <summary>
        /// Drops selected beams whose elements no longer exist in the document.
        /// </summary>
        private void RemoveNotExists()
        {
            // Walked backwards so RemoveAt does not skip the next item.
            for (var i = SelectedAdvancedBeams.Count - 1; i >= 0; i--)
            {
                if (!SelectedAdvancedBeams[i].StillExists())
                    SelectedAdvancedBeams.RemoveAt(i);
            }
        }

        /// <summary>
        /// Finds crossings of one beam with other selected beams. Crossings found through joins
        /// carry a computed intersection point; remaining beams found at an end of the curve become
        /// crossings at that end point.
        /// </summary>
        private List<BeamsIntersection> GetIntersections(
            AdvancedBeam advancedBeam, ICollection<ElementId> selectedWallsIds)
        {
            // Candidates touching the start (end 0) and the end (end 1) of the beam's curve are
            // found first; joins below remove the partners they already handle from these lists.
            var result = new List<BeamsIntersection>();

            // Получение всех объектов, пересекающихся с данным
            var intersectedByStart = IntersectionUtils.GetElementsIntersectedWithCurveByEnd(
                advancedBeam,
                SelectedAdvancedBeams,
                0);
            // Index 1 selects the curve's end point, as index 0 selected its start.
            var intersectedByEnd = IntersectionUtils.GetElementsIntersectedWithCurveByEnd(
                advancedBeam,
                SelectedAdvancedBeams,
                1);

            // Join
            var joinElements = ((LocationCurve)advancedBeam.Beam.Location).get_ElementsAtJoin(0);
            // Elements joined at the start of the location curve, restricted to element kinds the
            // beam selection filter accepts.
            foreach (var item in joinElements.OfType<Element>().Where(BeamsSelectionFilter.IsAllowableElement))
            {
                if (item.Id == advancedBeam.Id)
                    continue;
                // The partner must be one of the selected beams, whose ids arrive in
                // selectedWallsIds.
                if (!selectedWallsIds.Contains(item.Id))
                    continue;
                // Parallel partners and partners lying entirely above or below the beam do not
                // form a crossing.
                if (GeomUtils.IsParallelTo(advancedBeam, item) || IsUnderOrAbove(advancedBeam, item))
                    continue;
                var advItem = SelectedAdvancedBeams.FirstOrDefault(aw => aw.Id == item.Id);
                if (advItem == null)
                    continue;

                // The crossing point is computed from both location lines.
                result.Add(new BeamsIntersection(
                    [advancedBeam, advItem],
                    IntersectionUtils.GetIntersectionPoint(advancedBeam.LocationLine, advItem.LocationLine)));
                // The partner is removed from the start-end candidates so it is not added a second
                // time as a crossing at the start point.
                if (intersectedByStart.Any(w => w.Id == item.Id))
                    intersectedByStart.Remove(intersectedByStart.First(w => w.Id == item.Id));
            }

            // Same pass for elements joined at the end of the curve, clearing matches from the end
            // candidates.
            joinElements = ((LocationCurve)advancedBeam.Beam.Location).get_ElementsAtJoin(1);
            foreach (var item in joinElements.OfType<Element>().Where(BeamsSelectionFilter.IsAllowableElement))
            {
                if (item.Id == advancedBeam.Id)
                    continue;
                if (!selectedWallsIds.Contains(item.Id))
                    continue;
                if (GeomUtils.IsParallelTo(advancedBeam, item) || IsUnderOrAbove(advancedBeam, item))
                    continue;
                var advItem = SelectedAdvancedBeams.FirstOrDefault(aw => aw.Id == item.Id);
                if (advItem == null)
                    continue;

                result.Add(new BeamsIntersection(
                    [advancedBeam, advItem],
                    IntersectionUtils.GetIntersectionPoint(advancedBeam.LocationLine, advItem.LocationLine)));
                if (intersectedByEnd.Any(w => w.Id == item.Id))
                    intersectedByEnd.Remove(intersectedByEnd.First(w => w.Id == item.Id));
            }

            // JOIN геометрии
            var joinedElements = JoinGeometryUtils.GetJoinedElements(
                Application.UiApplication.ActiveUIDocument.Document,
                advancedBeam.Beam);

            // Geometry joins are checked with the same filters as curve joins.
            foreach (var joinedElementId in joinedElements)
            {
                var item = Application.UiApplication.ActiveUIDocument.Document.GetElement(joinedElementId);
                if (item == null)
                    continue;
                if (!BeamsSelectionFilter.IsAllowableElement(item))
                    continue;

                if (item.Id == advancedBeam.Id)
                    continue;
                if (!selectedWallsIds.Contains(item.Id))
                    continue;
                if (GeomUtils.IsParallelTo(advancedBeam, item) || IsUnderOrAbove(advancedBeam, item))
                    continue;
                var advItem = SelectedAdvancedBeams.FirstOrDefault(aw => aw.Id == item.Id);
                if (advItem == null)
                    continue;

                var ip = IntersectionUtils.GetIntersectionPoint(advancedBeam.LocationLine, advItem.LocationLine);
                // A crossing from a geometry join is added only when the two location lines give a
                // point; otherwise the partner stays in the end-candidate lists.
                if (ip != null)
                {
                    result.Add(new BeamsIntersection(
                        [advancedBeam, advItem], ip));

                    // A geometry join is not tied to either end, so the partner is removed from
                    // both candidate lists.
                    if (intersectedByStart.Any(w => w.Id == item.Id))
                        intersectedByStart.Remove(intersectedByStart.First(w => w.Id == item.Id));
                    if (intersectedByEnd.Any(w => w.Id == item.Id))
                        intersectedByEnd.Remove(intersectedByEnd.First(w => w.Id == item.Id));
                }
            }

            // Candidates that no join claimed become crossings at the beam's start point; the cast
            // requires them to be AdvancedBeam.
            foreach (var baseLinearAdvancedElement in intersectedByStart)
            {
                result.Add(new BeamsIntersection(
                    [advancedBeam, (AdvancedBeam)baseLinearAdvancedElement],
                    advancedBeam.LocationLine.GetEndPoint(0)));
            }

            // Leftover end-1 candidates become crossings at the beam's end point.
            foreach (var baseLinearAdvancedElement in intersectedByEnd)
            {
                result.Add(new BeamsIntersection(
                    [advancedBeam, (AdvancedBeam)baseLinearAdvancedElement],
                    advancedBeam.LocationLine.GetEndPoint(1)));
            }

            return result;
        }

        /// <summary>
        /// Removes crossings whose element id sets equal those of another crossing. Beam A finds
        /// {A, B} and beam B finds {B, A}; one of them is removed. After each removal the scan
        /// restarts, until a full pass finds no pair.
        /// </summary>
        private void RemoveMatchingBySameWallsIntersections()
        {
            var b = true;
            while (b)
            {
                // b tells the outer loop whether another pass is needed; bb stops both inner loops
                // after a removal, because indices have shifted.
                b = false;
                var bb = false;
                for (var i = 0; i < BeamsIntersections.Value.Count; i++)
                {
                    if (bb)
                        break;
                    var item = BeamsIntersections.Value[i];
                    // Single-element crossings are never compared or removed.
                    if (item.Elements.Count == 1)
                        continue;
                    for (var j = 0; j < BeamsIntersections.Value.Count; j++)
                    {
                        if (bb)
                            break;
                        if (i == j)
                            continue;
                        var f = BeamsIntersections.Value[j];
                        if (f.Elements.Count == 1)
                            continue;

                        // Ids are compared as sets, so the order of elements in the two crossings
                        // does not matter.
                        var firstItem = new HashSet<ElementId>(item.Elements.Select(w => w.Id));
                        if (!firstItem.SetEquals(f.Elements.Select(w => w.Id)))
                            continue;

                        bb = true;
                        b = true;
                        // Index j is removed, and i is kept; the restart then rescans from the
                        // beginning.
                        BeamsIntersections.Value.RemoveAt(j);
                    }
                }
            }
        }

        /// <summary>
        /// Объединить пересечения с общими элементами
        /// </summary>
        private void UnionIntersections()
        {
            // Merges crossings that are close together, share an element and are not fully
            // parallel. Merged crossings are set to null during the loop so indices stay stable,
            // and the nulls are removed at the end.
            for (var i = 0; i < BeamsIntersections.Value.Count; i++)
            {
                // A crossing already merged into another is null and is skipped.
                if (BeamsIntersections.Value[i] == null)
                    continue;

                var item = BeamsIntersections.Value[i];
                if (item.Elements.Count == 1)
                    continue;
                for (var j = 0; j < BeamsIntersections.Value.Count; j++)
                {
                    if (i == j)
                        continue;
                    if (BeamsIntersections.Value[j] == null)
                        continue;
                    var f = BeamsIntersections.Value[j];
                    if (f.Elements.Count == 1)
                        continue;

                    // 2021-06-16
                    var minimumDistance = new[]
                    {
                        item.Elements.Min(w => w.Width / 2),
                        f.Elements.Min(w => w.Width / 2),
                    }.Min();

                    // Crossings are merged only if their points, taken at Z = 0, lie within the
                    // smallest half-width among both crossings' elements. Example: widths 0.8 and
                    // 1.0 ft in one, 0.6 ft in the other give min(0.4, 0.3) = 0.3 ft.
                    if (item.IntersectionPointWithZeroZ.DistanceTo(f.IntersectionPointWithZeroZ) > minimumDistance)
                        continue;

                    // The two crossings must share at least one element id.
                    if (!item.HasAnyElement(f.Elements.Select(e => e.Id).ToList()))
                    {
                        continue;
                    }

                    // Counts pairs of distinct elements, one from each crossing, that are
                    // parallel.
                    var count = 0;
                    foreach (var element in item.Elements)
                    {
                        foreach (var fElement in f.Elements)
                        {
                            if (element.Id == fElement.Id)
                                continue;
                            if (GeomUtils.IsParallelTo(element, fElement))
                                count++;
                        }
                    }

                    // If that count equals the number of elements in item, the crossings are not
                    // merged. For item {A, B} and f {B, C} with A parallel to C, the count is 1
                    // against 2, so they merge.
                    if (item.Elements.Count == count)
                    {
                        continue;
                    }

                    // Elements of f that item lacks are added to it.
                    foreach (var fElement in f.Elements)
                    {
                        if (!item.HasElement(fElement.Id))
                            item.AddElement(fElement);
                    }

                    // f's point is added to item, so the merged crossing keeps both points.
                    item.AddIntersectionPoint(BeamsIntersections.Value[j].IntersectionPoint);

                    // Setting the slot to null keeps every index valid for the rest of this loop.
                    BeamsIntersections.Value[j] = null;
                }
            }

            // Backward removal of the null slots left by merging.
            for (var i = BeamsIntersections.Value.Count - 1; i >= 0; i--)
            {
                if (BeamsIntersections.Value[i] == null)
                    BeamsIntersections.Value.RemoveAt(i);
            }
        }

        /// <summary>
        /// True when the beam's solid lies wholly above or below the element's solid, judged from
        /// the Z values of their tessellated edges rounded to two decimals.
        /// </summary>
        private bool IsUnderOrAbove(AdvancedBeam beam, Element checkedElement)
        {
            // Rounding to two decimals makes heights that differ only by tiny float noise compare
            // as equal.
            var zPoints = beam.Geometry.Solid.Edges
                .OfType<Edge>()
                .SelectMany(e => e.Tessellate())
                .Select(p => Math.Round(p.Z, 2))
                .ToList();

            // Min and Max throw on an empty list, so the solid must have at least one edge.
            var minBeamHeight = zPoints.Min();
            var maxBeamHeight = zPoints.Max();

            zPoints = GeomUtils.GetSolid(checkedElement)
                .Edges.OfType<Edge>()
                .SelectMany(e => e.Tessellate())
                .Select(p => Math.Round(p.Z, 2))
                .ToList();

            var minElementHeight = zPoints.Min();
            var maxElementHeight = zPoints.Max();

            // Touching counts as above: a beam from 3.00 to 3.50 over an element from 0.00 to 3.00
            // gives 3.00 >= 3.00, so the result is true.
            if (minBeamHeight >= maxElementHeight)
                return true;
            if (maxBeamHeight <= minElementHeight)
                return true;

            return false;
        }

        /// <summary>
        ///     Команда создания армирования
        /// </summary>
        public ICommand ReinforcementCommand => new RelayCommand(Reinforcement);

        /// <summary>
        /// Creates rebars for the selected groups after checks for enabled creation kinds, a
        /// selection, and loaded rebar shapes. The work runs later through Revit's event, inside a
        /// transaction group.
        /// </summary>
        private void Reinforcement()
        {
            var doc = Application.UiApplication.ActiveUIDocument.Document;

            // If no kind of reinforcement is enabled in settings, a localized alert is shown and
            // nothing runs.
            if (!Settings.Instance.CreateLongitudinalReinforcement &&
                !Settings.Instance.CreateTransverseReinforcement &&
                !Settings.Instance.CreateIntersectionsReinforcement)
            {
                MessageBox.Show(
                    Language.GetItem("m24"),
                    MessageBoxIcon.Alert);
                return;
            }

            // As with copying, null (partly selected) counts as selected; only explicit false is
            // left out.
            var selectedGroupsOfBeams = BeamsGroups.Where(g =>
            {
                var condition1 = g.Selected;
                if (condition1.HasValue && !condition1.Value)
                    return false;
                return true;
            }).ToList();

            // Intersection groups have a plain bool Selected.
            var selectedIntersectionGroups = IntersectionGroups.Where(g => g.Selected).ToList();

            if (!selectedGroupsOfBeams.Any() && !selectedIntersectionGroups.Any())
            {
                MessageBox.Show(
                    Language.GetItem("m25"),
                    MessageBoxIcon.Alert);
                return;
            }

            // With no RebarShape types in the document the user is asked whether to go on;
            // answering no ends the command.
            var types = new FilteredElementCollector(doc).OfClass(typeof(RebarShape))
                .WhereElementIsElementType().ToList();
            if (!types.Any())
            {
                if (!MessageBox.ShowYesNo(
                        Language.GetItem("m27"),
                        MessageBoxIcon.Question))
                    return;
            }

            // The window is disabled before Act is queued; Act re-enables it only when the window
            // stays open.
            IsEnabled = false;

            // Act runs through Application.RevitEvent.Run, like the closing command, so the
            // transactions below start from there and not directly from the button handler.
            void Act()
            {
                // The group merges the inner transaction and shape cleanup into one undo entry
                // through Assimilate.
                using (var transGroup = new TransactionGroup(doc, Language.GetPluginLocalName(ModPlusConnector.Instance)))
                {
                    transGroup.Start();

                    // Collect runs before any rebar is created, and Clean runs after the commit.
                    RebarShapeCleanService.Collect();

                    using (var transaction = new Transaction(doc, "Create reinforcement"))
                    {
                        // The warning swallower is attached to the transaction before Start.
                        WarningSwallower.Set(transaction);

                        transaction.Start();

                        // A new result service is created per run; every creation helper below
                        // writes into it.
                        _resultService = new ResultService();
                        RebarBendRuleService.Instance.ClearShowedErrors();
                        RebarTypeService.Instance.ClearCache();
                        RebarShapeSearchService.Instance.ClearCache();

                        try
                        {
                            // Удаление старого армирования
                            if (Settings.Instance.RemoveReinforcementOption != RemoveReinforcementOption.NotRemove)
                            {
                                // Old rebars are removed before any new ones are created, inside
                                // the same transaction.
                                _parentWindow.SetProgressText(Language.GetItem("p8"), DispatcherPriority.Background);
                                RemoveOldReinforcement(selectedGroupsOfBeams, selectedIntersectionGroups, doc);
                            }

                            // Progress counts one step per selected beam per enabled beam kind.
                            // Example: groups with 3 and 2 selected beams and both kinds on give
                            // (3 + 2) * 2 = 10.
                            var count = 0;
                            var coef = 1;
                            if (Settings.Instance.CreateLongitudinalReinforcement &&
                                Settings.Instance.CreateTransverseReinforcement)
                                coef = 2;
                            foreach (var beamsGroup in selectedGroupsOfBeams)
                                count += beamsGroup.AdvancedBeams.Count(b => b.Selected) * coef;

                            ProgressMaximum = count;
                            // count is reused as the 1-based step number for the progress text and
                            // value.
                            count = 1;

                            if (Settings.Instance.CreateLongitudinalReinforcement)
                            {
                                // Создание продольного армирования
                                foreach (var beamsGroup in selectedGroupsOfBeams)
                                {
                                    // Only selected beams whose elements still exist are
                                    // processed.
                                    foreach (var advancedBeam in beamsGroup.AdvancedBeams.Where(b =>
                                                 b.Selected && ElementUtils.ElementExists(b)))
                                    {
                                        _parentWindow.SetProgressText(
                                            $"{Language.GetItem("p9")}: {count}/{ProgressMaximum} [id: {advancedBeam.Beam.Id}]",
                                            DispatcherPriority.Background);
                                        _parentWindow.SetProgressValue(count, DispatcherPriority.Background);

                                        // Установка защитного слоя 0 мм поскольку выпуски могут вылезать за пределы балки
                                        RebarCoverUtils.SetRebarCover(advancedBeam.Beam, 0.0, true, true, true);

                                        // Cover is set to zero on all three options before the
                                        // bars are created.
                                        CreateBeamLongitudinalReinforcement(advancedBeam);
                                        count++;
                                    }
                                }

                                // The document regenerates after all longitudinal bars and before
                                // any transverse bar.
                                doc.Regenerate();
                            }

                            if (Settings.Instance.CreateTransverseReinforcement)
                            {
                                // Создание поперечного армирования
                                foreach (var beamsGroup in selectedGroupsOfBeams)
                                {
                                    foreach (var advancedBeam in beamsGroup.AdvancedBeams.Where(b =>
                                                 b.Selected && ElementUtils.ElementExists(b)))
                                    {
                                        _parentWindow.SetProgressText(
                                            $"{Language.GetItem("p10")}: {count}/{ProgressMaximum} [id: {advancedBeam.Beam.Id}]",
                                            DispatcherPriority.Background);
                                        _parentWindow.SetProgressValue(count, DispatcherPriority.Background);

                                        // Transverse bars continue the same step count started by
                                        // the longitudinal pass.
                                        CreateBeamTransverseReinforcement(advancedBeam);
                                        count++;
                                    }
                                }
                            }

                            if (Settings.Instance.CreateIntersectionsReinforcement)
                            {
                                // Армирование пересечений
                                count = 0;
                                // Intersections have their own progress range: count and maximum
                                // are reset for this pass.
                                foreach (var intersectionsGroup in selectedIntersectionGroups)
                                    count += intersectionsGroup.Intersections.Count;
                                ProgressMaximum = count;
                                count = 1;
                                foreach (var intersectionsGroup in selectedIntersectionGroups)
                                {
                                    // A crossing is processed only if all of its elements still
                                    // exist.
                                    foreach (var intersectionGroup in intersectionsGroup.Intersections
                                                 .Where(w => w.Elements.All(e => ElementUtils.ElementExists(e))))

                                    {
                                        foreach (var advancedBeam in intersectionGroup.Elements.OfType<AdvancedBeam>())
                                        {
                                            // Cover on every beam in the crossing is set to zero
                                            // before its details are created.
                                            RebarCoverUtils.SetRebarCover(advancedBeam.Beam, 0.0, true, true, true);
                                        }

                                        _parentWindow.SetProgressText(
                                            $"{Language.GetItem("p11")}: {count}/{ProgressMaximum}",
                                            DispatcherPriority.Background);
                                        _parentWindow.SetProgressValue(count, DispatcherPriority.Background);
                                        // The cast passes the crossing on as a BeamsIntersection.
                                        CreateIntersectionReinforcement((BeamsIntersection)intersectionGroup);
                                        count++;
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // An exception ends the remaining creation, but everything created
                            // before it is still committed below.
                            ExceptionBox.ShowInExceptionBox(exception);
                        }

                        // The window closes unless settings keep it open; when kept, the progress
                        // bar is cleared and the window enabled again.
                        if (!Settings.Instance.NotCloseWindow)
                        {
                            _parentWindow.Close();
                        }
                        else
                        {
                            ClearProgressBar();
                            IsEnabled = true;
                        }

                        // Вывод результата в окно, только если не закрывать рабочее окно
                        if (Settings.Instance.NotCloseWindow)
                            _resultService.Show(_parentWindow);
                        else
                            _resultService.Show(Application.GetRevitWindowHandle());
                        // The commit happens after results are shown.
                        transaction.Commit();
                    }

                    // Runs after the commit, before the group is assimilated, so its changes
                    // become part of the same undo entry.
                    RebarShapeCleanService.Clean();

                    transGroup.Assimilate();
                }
            }

            Application.RevitEvent.Run(Act);
        }

        /// <summary>
        /// Удаление всего старого армирования
        /// </summary>
        /// <param name="selectedGroupsOfAdvancedBeams">Выделенные группы элементов <see cref="AdvancedBeam"/></param>
        /// <param name="selectedIntersectionGroups">Выделенные группы пересечений</param>
        /// <param name="doc">Текущий документ <see cref="Document"/></param>
        private void RemoveOldReinforcement(
            IEnumerable<BeamsGroup> selectedGroupsOfAdvancedBeams,
            IEnumerable<IntersectionsGroup> selectedIntersectionGroups,
            Document doc)
        {
            // Decides which rebars hosted by selected beams are deleted. RemoveAll takes every
            // hosted rebar; otherwise only rebars tagged as the kind about to be recreated.
            var removeAll = Settings.Instance.RemoveReinforcementOption == RemoveReinforcementOption.RemoveAll;
            var elementsForDelete = new List<ElementId>();
            foreach (var beamsGroup in selectedGroupsOfAdvancedBeams)
            {
                foreach (var advancedBeam in beamsGroup.AdvancedBeams.Where(b => b.Selected))
                {
                    var hostData = RebarHostData.GetRebarHostData(advancedBeam.Beam);
                    var rebarsInHost = hostData.GetRebarsInHost();
                    if (rebarsInHost != null)
                    {
                        foreach (var rebar in rebarsInHost)
                        {
                            // In remove-all mode no tag is checked.
                            if (removeAll)
                            {
                                elementsForDelete.Add(rebar.Id);
                                continue;
                            }

                            // The tag is the ext parameter set when the rebar was created, such as
                            // BeamWorkingRebar in CreateBeamLongitudinalReinforcement.
                            var extValue = rebar.GetExtParameter(ExtStorageNames.ExtParameterName);
                            if (extValue == ExtStorageNames.BeamWorkingRebar &&
                                Settings.Instance.CreateLongitudinalReinforcement)
                            {
                                elementsForDelete.Add(rebar.Id);
                                continue;
                            }

                            if (extValue == ExtStorageNames.BeamTransverseRebar &&
                                Settings.Instance.CreateTransverseReinforcement)
                                elementsForDelete.Add(rebar.Id);
                        }
                    }
                }
            }

            // Intersection details are removed only when intersections are to be created or when
            // everything is removed, and only from selected beams in selected intersection groups.
            if (Settings.Instance.CreateIntersectionsReinforcement || removeAll)
            {
                foreach (var intersectionsGroup in selectedIntersectionGroups)
                {
                    foreach (var intersection in intersectionsGroup.Intersections)
                    {
                        foreach (var advancedBeam in intersection.Elements.OfType<AdvancedBeam>().Where(w => w.Selected))
                        {
                            var hostData = RebarHostData.GetRebarHostData(advancedBeam.Beam);
                            var rebarsInHost = hostData.GetRebarsInHost();
                            if (rebarsInHost != null)
                            {
                                foreach (var rebar in rebarsInHost)
                                {
                                    var extValue = rebar.GetExtParameter(ExtStorageNames.ExtParameterName);
                                    // Matches the literal tag set by the three intersection
                                    // creation methods.
                                    if (extValue == "BeamIntersectionDetail")
                                        elementsForDelete.Add(rebar.Id);
                                }
                            }
                        }
                    }
                }
            }

            // Ids are gathered first and deleted in one call, and only when there is something to
            // delete.
            if (elementsForDelete.Any())
                doc.Delete(elementsForDelete);
        }

        /// <summary>
        /// Creates the working bars of one beam from the data computed for its joint type. Any
        /// exception is recorded against the beam, and bars created before it remain.
        /// </summary>
        private void CreateBeamLongitudinalReinforcement(AdvancedBeam advancedBeam)
        {
            var reinforcementData = advancedBeam.ReinforcementData;
            try
            {
                List<RebarCreationData> rebarCreationData = null;
                // Only None and Straight joint types produce data; any other value leaves the data
                // null and the method returns.
                switch (reinforcementData.WorkRebarJointsType)
                {
                    case WorkRebarJointsType.None:
                        rebarCreationData = ReinforcementCalculationService
                            .GetDataForCreateLongitudinalReinforcementWithoutJoints(advancedBeam);
                        break;
                    case WorkRebarJointsType.Straight:
                        rebarCreationData = ReinforcementCalculationService
                            .GetDataForCreateLongitudinalReinforcementWithStraightJoints(advancedBeam);
                        break;
                }

                if (rebarCreationData == null)
                    return;

                foreach (var data in rebarCreationData)
                {
                    // Entries without a sketch are skipped.
                    if (data.Sketch == null)
                        continue;

                    // The segment count picks the shape: 1 segment gives Straight, 2 give LShaped,
                    // and 3 or more give UShaped.
                    var namedShape = data.Sketch.Count switch
                    {
                        1 => RebarNamedShape.Straight,
                        2 => RebarNamedShape.LShaped,
                        _ => RebarNamedShape.UShaped
                    };

                    RebarBarType type = null;
                    // Top bars use a separate diameter only when the data says so; otherwise type
                    // stays null and the working bar type is used.
                    if (data.ExtData == "Top" && reinforcementData.WorkingRebarAnotherDiameterOnTop)
                        type = reinforcementData.WorkingRebarTopDiameter.GetRebarBarType(namedShape);

                    var rebar = CreateRebarUtils.CreateRebar(
                        namedShape,
                        reinforcementData.WorkingRebarBarType,
                        data,
                        _resultService,
                        type);
                    if (rebar != null)
                    {
                        // The tag lets RemoveOldReinforcement find and delete these bars on the
                        // next run.
                        rebar.SetExtParameter(ExtStorageNames.ExtParameterName, ExtStorageNames.BeamWorkingRebar);
                        reinforcementData.WorkingRebarParameters?.ApplyToElement(rebar, _resultService);
                    }
                }
            }
            catch (Exception exception)
            {
                // The error is keyed by the beam id, using a localized format.
                _resultService.Add(
                    string.Format(Language.GetItem("re1"), advancedBeam.Beam.Id) + ": " + exception.Message,
                    advancedBeam.Beam.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Creates transverse bars for each shape in the beam's data at shared layout points. When
        /// a shape's geometry would meet the previous one, the points are moved along the beam by a
        /// running offset before it is placed.
        /// </summary>
        private void CreateBeamTransverseReinforcement(AdvancedBeam advancedBeam)
        {
            var reinforcementData = advancedBeam.ReinforcementData;
            // With no shapes nothing is computed.
            if (!reinforcementData.TransverseShapesPosition.Shapes.Any())
                return;

            List<XYZ> layoutPoints;
            try
            {
                // If the layout points cannot be computed the error is recorded and no shape is
                // created for this beam.
                layoutPoints = ReinforcementCalculationService.GetTransverseLayoutPoints(advancedBeam);
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(Language.GetItem("re2"), advancedBeam.Beam.Id) + ": " + exception.Message,
                    advancedBeam.Beam.Id.ToString(),
                    ResultItemType.Error);
                return;
            }

            TransverseShape previousShape = null;

            var offset = 0.0;
            // Shapes are placed in order of their orientation, and each one is compared against
            // the shape placed just before it.
            foreach (var shape in reinforcementData.TransverseShapesPosition.Shapes
                         .OrderBy(s => s.Definition.ShapeOrientation))
            {
                try
                {
                    shape.GenerateSketch();

                    var isIntersectGeometry = false;
                    // Two Horizontal_Three shapes in a row, or two Vertical_Three shapes in a row,
                    // are never moved; other pairs are tested for geometric overlap.
                    if (previousShape != null &&
                        shape.Definition.ImageName == TransverseShapeImageName.Horizontal_Three &&
                        previousShape.Definition.ImageName == TransverseShapeImageName.Horizontal_Three)
                        isIntersectGeometry = false;
                    else if (previousShape != null &&
                             shape.Definition.ImageName == TransverseShapeImageName.Vertical_Three &&
                             previousShape.Definition.ImageName == TransverseShapeImageName.Vertical_Three)
                        isIntersectGeometry = false;
                    else if (previousShape != null)
                        isIntersectGeometry =
                            ReinforcementCalculationService.IsIntersectShapeGeometry(shape, previousShape, advancedBeam);

                    if (isIntersectGeometry)
                    {
                        // offset is a running sum, and every point is moved by it along the
                        // centroid line. Example: the first overlap, with a previous bar of 0.033
                        // ft model diameter, moves all points 0.033 ft; later moves add to that,
                        // because the points keep their earlier shift.
                        offset += previousShape.RebarBarTypeWrapper.ModelDiameterFt;
                        for (var index = 0; index < layoutPoints.Count; index++)
                        {
                            layoutPoints[index] += advancedBeam.Geometry.LongitudinalCentroidLine.Direction *
                                                   offset;
                        }
                    }

                    // Set before creation, so a shape that fails later in this block still counts
                    // as the previous shape for the next one.
                    previousShape = shape;

                    // Shapes that cannot carry a hook in their sketch get Revit hooks instead.
                    if (!shape.Definition.CanSetHookInSketch)
                        shape.HookType = TransverseShapeHookType.RevitHook;

                    var namedShape = TransverseShapeUtils.ToNamedShape(shape.Definition.ImageName, shape.HookType);

                    // A rhombus shape that is a rectangular girth is created as Girth.
                    if (namedShape == RebarNamedShape.Rhombus && shape.IsRectangularGirth())
                        namedShape = RebarNamedShape.Girth;

                    // Null data skips this shape; the others are still created.
                    var firstIterationTransverseRebarsData =
                        ReinforcementCalculationService.GetDataForCreateTransverseReinforcement(
                            advancedBeam, layoutPoints, shape);
                    if (firstIterationTransverseRebarsData == null)
                    {
                        continue;
                    }

                    foreach (var rebarCreationData in firstIterationTransverseRebarsData)
                    {
                        var newRebar = CreateRebarUtils.CreateRebar(namedShape, shape.RebarBarTypeWrapper,
                            rebarCreationData, _resultService);
                        if (newRebar != null)
                        {
                            // Tagged as transverse so RemoveOldReinforcement can delete these
                            // bars.
                            newRebar.SetExtParameter(ExtStorageNames.ExtParameterName,
                                ExtStorageNames.BeamTransverseRebar);
                            shape.Parameters?.ApplyToElement(newRebar, _resultService);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The error names the shape's image name and the beam id, and the loop
                    // continues with the next shape.
                    _resultService.Add(
                        string.Format(Language.GetItem("re3"), shape.Definition.ImageName, advancedBeam.Beam.Id) + ": " + exception.Message,
                        advancedBeam.Beam.Id.ToString(),
                        ResultItemType.Error);
                }
            }
        }

        /// <summary>
        /// Dispatches by crossing type, and only when that type's create flag is on. Undefined
        /// crossings are skipped; any other value throws, which Reinforcement catches and which
        /// ends that run's creation.
        /// </summary>
        private void CreateIntersectionReinforcement(BeamsIntersection beamsIntersection)
        {
            switch (beamsIntersection.IntersectionType)
            {
                case IntersectionType.Corner:
                {
                    if (beamsIntersection.ReinforcementData.CornerCreate)
                        CreateCornerIntersectionReinforcement(beamsIntersection);

                    break;
                }
                case IntersectionType.Tshaped:
                {
                    if (beamsIntersection.ReinforcementData.TshapedCreate)
                        CreateTShapedIntersectionReinforcement(beamsIntersection);

                    break;
                }
                case IntersectionType.Cross:
                {
                    if (beamsIntersection.ReinforcementData.CrossCreate)
                        CreateCrossIntersectionReinforcement(beamsIntersection);

                    break;
                }
                case IntersectionType.Undefined:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(beamsIntersection.IntersectionType));
            }
        }

        /// <summary>
        /// Создание армирования для углового соединения балок
        /// </summary>
        /// <param name="beamsIntersection"></param>
        private void CreateCornerIntersectionReinforcement(BeamsIntersection beamsIntersection)
        {
            // Получение данных
            var data = (BeamsIntersectionReinforcementData)beamsIntersection.ReinforcementData;

            // The corner type picks the main shape and whether a second detail with its own bar
            // type is made. A: U; B: L; C: L plus a straight bar of the second type; D: L plus a
            // Knot of the second type; E: U.
            var type = data.CornerReinforcementType;
            var different = false;

            RebarNamedShape namedShape;
            var detailShape = RebarNamedShape.Straight;

            if (type == IntersectionCornerReinforcementType.TypeA)
            {
                namedShape = RebarNamedShape.UShaped;
            }
            else if (type == IntersectionCornerReinforcementType.TypeB)
            {
                namedShape = RebarNamedShape.LShaped;
            }
            else if (type == IntersectionCornerReinforcementType.TypeC)
            {
                namedShape = RebarNamedShape.LShaped;
                detailShape = RebarNamedShape.Straight;
                different = true;
            }
            else if (type == IntersectionCornerReinforcementType.TypeD)
            {
                namedShape = RebarNamedShape.LShaped;
                detailShape = RebarNamedShape.Knot;
                different = true;
            }
            else if (type == IntersectionCornerReinforcementType.TypeE)
            {
                namedShape = RebarNamedShape.UShaped;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }

            // These bar types are resolved before the try block, so a failure here reaches
            // Reinforcement's catch instead of the result list.
            var firstStirrupType = data.CornerFirstBarRebarBarType.GetRebarBarType(namedShape);
            // When the second bar type is not separate, both details use the first bar type.
            var stirrupType = different
                ? data.CornerSecondBarRebarBarType.GetRebarBarType(detailShape)
                : firstStirrupType;

            try
            {
                var intersectionDetailsRebarsData =
                    ReinforcementCalculationService.CalculateDataForCornerIntersectionDetails(
                        beamsIntersection, firstStirrupType, stirrupType);

                if (intersectionDetailsRebarsData != null)
                {
                    // First details use the main shape, the first bar type and the first
                    // parameters.
                    foreach (var rebarCreationData in intersectionDetailsRebarsData.FirstDetailRebarData)
                    {
                        var rebar = CreateRebarUtils.CreateRebar(namedShape, data.CornerFirstBarRebarBarType,
                            rebarCreationData, _resultService);

                        if (rebar != null)
                        {
                            rebar.SetExtParameter(
                                ExtStorageNames.ExtParameterName, "BeamIntersectionDetail");
                            data.CornerFirstParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }

                    // Second details use detailShape and, when separate, the second bar type and
                    // parameters.
                    foreach (var rebarCreationData in intersectionDetailsRebarsData.SecondDetailRebarData)
                    {
                        var rebar = CreateRebarUtils.CreateRebar(
                            detailShape,
                            different ? data.CornerSecondBarRebarBarType : data.CornerFirstBarRebarBarType,
                            rebarCreationData,
                            _resultService);

                        if (rebar != null)
                        {
                            rebar.SetExtParameter(
                                ExtStorageNames.ExtParameterName, "BeamIntersectionDetail");

                            if (different)
                                data.CornerSecondParameters?.ApplyToElement(rebar, _resultService);
                            else
                                data.CornerFirstParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The error is keyed by all element ids in the crossing, each written as "id=...".
                var id = string.Join(",", beamsIntersection.Elements.Select(w => $"id={w.Id}"));
                _resultService.Add(
                    string.Format(Language.GetItem("re9"), id) + " " + exception.Message, id, ResultItemType.Error);
            }
        }

        /// <summary>
        /// Создание армирования для Т-образного соединения балок
        /// </summary>
        /// <param name="beamsIntersection"></param>
        private void CreateTShapedIntersectionReinforcement(BeamsIntersection beamsIntersection)
        {
            // Получение данных
            var data = (BeamsIntersectionReinforcementData)beamsIntersection.ReinforcementData;

            // T-shaped types map as A: U; B: U plus a straight second bar of its own type; C: L;
            // D: L plus a straight second bar of its own type.
            var type = data.TshapedReinforcementType;
            var different = false;

            RebarNamedShape namedShape;
            var detailShape = RebarNamedShape.Straight;
            if (type == IntersectionTshapedReinforcementType.TypeA)
            {
                namedShape = RebarNamedShape.UShaped;
            }
            else if (type == IntersectionTshapedReinforcementType.TypeB)
            {
                namedShape = RebarNamedShape.UShaped;
                detailShape = RebarNamedShape.Straight;
                different = true;
            }
            else if (type == IntersectionTshapedReinforcementType.TypeC)
            {
                namedShape = RebarNamedShape.LShaped;
            }
            else if (type == IntersectionTshapedReinforcementType.TypeD)
            {
                namedShape = RebarNamedShape.LShaped;
                detailShape = RebarNamedShape.Straight;
                different = true;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }

            // As with corners, the bar types are resolved outside the try block.
            var firstStirrupType = data.TshapedFirstBarRebarBarType.GetRebarBarType(namedShape);
            RebarBarType stirrupType = different
                ? data.TshapedSecondBarRebarBarType.GetRebarBarType(detailShape)
                : firstStirrupType;

            try
            {
                var intersectionDetailsRebarsData =
                    ReinforcementCalculationService.CalculationDataForTShapedIntersectionDetails(
                        beamsIntersection, firstStirrupType, stirrupType);
                if (intersectionDetailsRebarsData != null)
                {
                    // The first and second detail lists are processed the same way as in the
                    // corner method.
                    foreach (var rebarCreationData in intersectionDetailsRebarsData.FirstDetailRebarData)
                    {
                        var rebar = CreateRebarUtils.CreateRebar(namedShape, data.TshapedFirstBarRebarBarType,
                            rebarCreationData, _resultService);

                        if (rebar != null)
                        {
                            rebar.SetExtParameter(
                                ExtStorageNames.ExtParameterName, "BeamIntersectionDetail");
                            data.TshapedFirstParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }

                    foreach (var rebarCreationData in intersectionDetailsRebarsData.SecondDetailRebarData)
                    {
                        var rebar = CreateRebarUtils.CreateRebar(
                            detailShape,
                            different ? data.TshapedSecondBarRebarBarType : data.TshapedFirstBarRebarBarType,
                            rebarCreationData,
                            _resultService);

                        if (rebar != null)
                        {
                            rebar.SetExtParameter(
                                ExtStorageNames.ExtParameterName, "BeamIntersectionDetail");

                            if (different)
                                data.TshapedSecondParameters?.ApplyToElement(rebar, _resultService);
                            else
                                data.TshapedFirstParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The error uses its own localized format, keyed by the joined element ids.
                var id = string.Join(",", beamsIntersection.Elements.Select(w => $"id={w.Id}"));
                _resultService.Add(
                    string.Format(Language.GetItem("re10"), id) + " " + exception.Message, id, ResultItemType.Error);
            }
        }

        /// <summary>
        /// Создание армирования для крестообразного соединения балок
        /// </summary>
        /// <param name="beamsIntersection"></param>
        private void CreateCrossIntersectionReinforcement(BeamsIntersection beamsIntersection)
        {
            // Получение данных
            var data = beamsIntersection.ReinforcementData;

            // Crosses always use straight bars for both details, each with its own bar type and
            // parameters.
            var firstStirrupType = data.CrossFirstBarRebarBarType.GetRebarBarType(RebarNamedShape.Straight);
            var stirrupType = data.CrossSecondBarRebarBarType.GetRebarBarType(RebarNamedShape.Straight);

            try
            {
                var intersectionDetailsRebarsData =
                    ReinforcementCalculationService.CalculationDataForCrossIntersectionDetails(
                        beamsIntersection, firstStirrupType, stirrupType);

                if (intersectionDetailsRebarsData != null)
                {
                    // Every created bar is tagged BeamIntersectionDetail, like the corner and
                    // T-shaped details.
                    foreach (var rebarCreationData in intersectionDetailsRebarsData.FirstDetailRebarData)
                    {
                        var rebar = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                            data.CrossFirstBarRebarBarType, rebarCreationData, _resultService);

                        if (rebar != null)
                        {
                            rebar.SetExtParameter(
                                ExtStorageNames.ExtParameterName, "BeamIntersectionDetail");
                            data.CrossFirstParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }

                    foreach (var rebarCreationData in intersectionDetailsRebarsData.SecondDetailRebarData)
                    {
                        var rebar = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                            data.CrossSecondBarRebarBarType, rebarCreationData, _resultService);

                        if (rebar != null)
                        {
                            rebar.SetExtParameter(
                                ExtStorageNames.ExtParameterName, "BeamIntersectionDetail");
                            data.CrossSecondParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are recorded against the joined element ids, as in the other crossing
                // methods.
                var id = string.Join(",", beamsIntersection.Elements.Select(w => $"id={w.Id}"));
                _resultService.Add(
                    string.Format(Language.GetItem("re11"), id) + " " + exception.Message, id, ResultItemType.Error);
            }
        }
    }
}
