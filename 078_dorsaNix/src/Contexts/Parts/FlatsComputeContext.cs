/*
 * Runs the flat calculation and rounded-area calculation for rooms in a Revit document. Commands
 * first gather rooms, either by the CollectFlatsIn scope or by interactive picking. They then hand
 * the Revit work to RevitInterop.RevitEvent.Run, where every change is made inside explicit
 * transactions. CalculateFlats rebuilds the inherited Flats list. It groups rooms into flats,
 * fills their data from the room matrix, and computes areas and optional typification. When
 * typical floors are taken into account, flats on typical-floor levels are not computed but get
 * their parameters copied from the typical-floor flats. After a run, MarkActual and
 * MainContext.RegisterFlatsChange are called. A selection-monitor handler keeps each flat's
 * IsSelected in step with the rooms selected in Revit.
 */
namespace dorsaNix.Contexts.Parts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI.Selection;
    using Enums;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;
    using Models;
    using Services;
    using Utils;

    /// <summary>
    /// Context for calculation flats
    /// </summary>
    internal class FlatsComputeContext : FlatsPartContext
    {
        /// <summary>
        /// Backing field for CollectFlatsIn. It decides which rooms are gathered when no rooms are
        /// preselected, and it picks the branch CalculateFlats takes when typical floors are
        /// considered.
        /// </summary>
        private ViewOrModel _collectFlatsIn;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlatsComputeContext"/> class.
        /// </summary>
        /// <param name="mainContext">Instance of main context</param>
        public FlatsComputeContext(MainContext mainContext)
            : base(mainContext)
        {
            // Created once and exposed without a setter. CalculateRoundedArea clears and refills
            // this same instance, so UI bindings never need to be rebound.
            RoundedAreaRooms = new ObservableCollection<RoomWrapper>();
        }

        /// <summary>
        /// Откуда следует включать квартиры в обработку
        /// </summary>
        public ViewOrModel CollectFlatsIn
        {
            get => _collectFlatsIn;
            set
            {
                // Returning on an equal value avoids raising a change notification when nothing
                // changed.
                if (_collectFlatsIn == value)
                    return;
                _collectFlatsIn = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command for calculate flats
        /// </summary>
        public ICommand CalculateCommand =>
            new RelayCommand(() => SafeExecute.ExecuteAsync(
                async () =>
                {
                    // When the awaited initial check returns false, nothing is sent to Revit.
                    if (!await IsAllowInitialCheck())
                        return;

                    // The filter stays null unless the flats-compute filter setting is enabled,
                    // and a null filter is passed on as is.
                    ElementApplyFilter filter = null;
                    if (MainContext.Configuration.Settings.UseFilterInFlatsCompute)
                        filter = MainContext.Configuration.Settings.FlatsComputeRoomParameterFilter;

                    // Passing null means no rooms are preselected, so each branch of
                    // CalculateFlats gathers rooms by its own rule.
                    CalculateFlats(null, filter);
                }));

        /// <summary>
        /// Command for calculate flats
        /// </summary>
        public ICommand CalculateBySelectedRoomsCommand =>
            new RelayCommand(() => SafeExecute.ExecuteAsync(
                async () =>
                {
                    // Same initial check as the whole-scope command, so picking never starts when
                    // it fails.
                    if (!await IsAllowInitialCheck())
                        return;

                    ElementApplyFilter filter = null;
                    if (MainContext.Configuration.Settings.UseFilterInFlatsCompute)
                        filter = MainContext.Configuration.Settings.FlatsComputeRoomParameterFilter;

                    // PickRooms returns an empty list when the user cancels or picking fails, and
                    // in that case nothing is calculated.
                    var rooms = PickRooms(filter);
                    if (rooms.Any())
                    {
                        // Switching to View before calculating matters because the Model branch of
                        // CalculateFlats ignores preselected rooms. Only the View branch uses the
                        // picked list when typical floors are considered.
                        CollectFlatsIn = ViewOrModel.View;
                        CalculateFlats(rooms, filter);
                    }
                }));

        /// <summary>
        /// Command for lock selected flats
        /// </summary>
        public ICommand LockSelectedFlatsCommand =>
            new RelayCommand<IList<object>>(
                objects => LockFlats(objects.OfType<Flat>().ToList(), true));

        /// <summary>
        /// Command for calculate rounded flats areas
        /// </summary>
        public ICommand CalculateRoundedAreaCommand =>
            new RelayCommand(() => SafeExecute.Execute(
                () =>
                {
                    // Rounded-area calculation has its own filter switch and filter, separate from
                    // those of the flats calculation.
                    ElementApplyFilter filter = null;
                    if (MainContext.Configuration.Settings.UseFilterInRoundedAreaCalculation)
                        filter = MainContext.Configuration.Settings.RoundedAreaCalculationRoomParameterFilter;

                    // Keeps only placed rooms, and drops locked rooms unless
                    // ComputeAreasOfLockedFlats is on. For example, a placed but locked room is
                    // skipped when that setting is false.
                    var rooms = ElementSelectorService.GetRooms(CollectFlatsIn, true, filter)
                        .Select(r => new RoomWrapper(r))
                        .Where(r => r.IsPlaced && (!r.Locked || MainContext.Configuration.Settings.ComputeAreasOfLockedFlats))
                        .ToList();

                    // CalculateRoundedArea may remove further rooms, and it shows a message
                    // instead of computing when none are left.
                    CalculateRoundedArea(rooms);
                }));

        /// <summary>
        /// Command for calculate rounded flats areas by selected rooms
        /// </summary>
        public ICommand CalculateRoundedAreaBySelectedRoomsCommand =>
            new RelayCommand(() => SafeExecute.Execute(
                () =>
                {
                    ElementApplyFilter filter = null;
                    if (MainContext.Configuration.Settings.UseFilterInRoundedAreaCalculation)
                        filter = MainContext.Configuration.Settings.RoundedAreaCalculationRoomParameterFilter;

                    // Picked rooms pass only the RoomSelectionFilter during picking, then go on as
                    // they are; the placed and locked checks of the whole-scope command are not
                    // applied.
                    var rooms = PickRooms(filter);

                    CalculateRoundedArea(rooms);
                }));

        /// <summary>
        /// Collection for RoundedArea
        /// </summary>
        public ObservableCollection<RoomWrapper> RoundedAreaRooms { get; }

        /// <summary>
        /// Выбрать выбранные в таблице комнаты в проекте
        /// </summary>
        public ICommand ShowSelectedRoomsCommand =>
            new RelayCommand<IList<object>>(
                objects => SafeExecute.Execute(
                    () =>
                    {
                        // Only RoomWrapper items from the table selection are used, and any other
                        // selected objects are ignored.
                        var rooms = objects.OfType<RoomWrapper>().ToList();
                        try
                        {
                            // The same ids are first made the Revit selection and then shown in
                            // the view. A failure in either call is reported through a
                            // UserException box instead of propagating.
                            var ids = rooms.Select(r => r.Id).ToList();
                            RevitInterop.UiDocument.Selection.SetElementIds(ids);
                            RevitInterop.UiDocument.ShowElements(ids);
                        }
                        catch (Exception exception)
                        {
                            ExceptionBox.ShowInExceptionBox(new UserException(exception.Message, true, false));
                        }
                    }));

        /// <summary>
        /// Calculate flats
        /// </summary>
        /// <param name="preSelectedRooms">Предварительно выбранные помещения. Если не задано - то будут выбраны все помещения</param>
        /// <param name="filter">Параметресвые фильтры по помещениям</param>
        /// <param name="onCompleted">Действие по завершении расчета</param>
        public void CalculateFlats(IReadOnlyCollection<RoomWrapper> preSelectedRooms, ElementApplyFilter filter, Action onCompleted = null)
        {
            // All work runs inside the delegate given to RevitEvent.Run. onCompleted is invoked
            // only at its end, after MarkActual and RegisterFlatsChange.
            RevitInterop.RevitEvent.Run(
                () => SafeExecute.Execute(
                () =>
                {
                    // Records whether UnmergeMultilevelFlats reassigned flat ids in either
                    // typical-floor branch, and is reported to MainContext as a structure change.
                    bool structureChanged = false;
                    // Every transaction opened below runs inside one transaction group, which is
                    // assimilated at the end.
                    InvokeInTransactionGroup(
                        () =>
                        {
                            // Flats is emptied first, so the list holds only the results of this
                            // run.
                            Flats.Clear();

                            // One service instance is shared by filling, area computing and
                            // parameter copying for the whole run.
                            var flatComputeService = new FlatComputeService(MainContext.Configuration.Settings);

                            // When this setting is off, the else branch fills and computes every
                            // flat directly with no typical-floor handling.
                            var takeIntoAccountTypicalFloors = MainContext.Configuration.Settings.TakeIntoAccountTypicalFloors;
                            if (takeIntoAccountTypicalFloors)
                            {
                                // A missing table becomes an empty one, so every room counts as
                                // non-typical. Entries with HasError are ignored here and in the
                                // level matching below.
                                var typicalFloorTable = MainContext.Configuration.CurrentTypicalFloorTable
                                                        ?? new TypicalFloorTable();
                                // Distinct removes repeated typical floors before their rooms are
                                // looked up.
                                var typicalFloors = typicalFloorTable.Entries.Where(e => !e.HasError).Select(e => e.TypicalFloor).Distinct().ToList();
                                var typicalRooms = ElementSelectorService.GetTypicalFloorRooms(typicalFloors).ToList();
                                // The Model branch ignores preSelectedRooms, excludes the
                                // typical-floor rooms themselves and fills those rooms separately.
                                // The else branch uses preselected rooms when given and fills only
                                // non-typical rooms.
                                if (CollectFlatsIn == ViewOrModel.Model)
                                {
                                    // Rooms whose Id appears among typicalRooms are excluded,
                                    // because they are the copy sources and are handled on their
                                    // own below.
                                    var rooms = ElementSelectorService.GetRooms(CollectFlatsIn, true, filter)
                                        .Select(r => new RoomWrapper(r))
                                        .Where(r => r.IsPlaced && typicalRooms.All(tr => tr.Id != r.Id))
                                        .ToList();

                                    // Разделяем помещения на типовые и не типовые
                                    var typicalEtageRooms = new List<RoomWrapper>();
                                    // Both lists start empty, and every room is placed in exactly
                                    // one of them.
                                    var notTypicalEtageRooms = new List<RoomWrapper>();
                                    // A room counts as typical when its level matches the Floor of
                                    // any entry without errors. For example, a room on a level
                                    // matched by an entry goes to typicalEtageRooms, and a room on
                                    // an unmatched level goes to notTypicalEtageRooms.
                                    foreach (var room in rooms)
                                    {
                                        // FirstOrDefault is used only as an existence test; the
                                        // matched entry itself is not used.
                                        var typicalFloor = typicalFloorTable.Entries.Where(e => !e.HasError)
                                            .FirstOrDefault(e => room.Level.IsMatch(e.Floor));
                                        if (typicalFloor != null)
                                            typicalEtageRooms.Add(room);
                                        else
                                            notTypicalEtageRooms.Add(room);
                                    }

                                    // Развести мультиуровневые квартиры, если таковые имеются на типовых этажах
                                    structureChanged |= UnmergeMultilevelFlats(typicalEtageRooms);

                                    // Collects flats that are computed in this run, which come
                                    // from the placed typical-floor rooms and the non-typical
                                    // rooms.
                                    var flats = new List<Flat>();

                                    // Заполняем данные для квартир (расчитываем площади позднее)
                                    var typicalRoomsInModel = typicalRooms.Where(r => r.IsPlaced).ToList();
                                    // The fill transaction is opened only when there is something
                                    // to fill.
                                    if (typicalRoomsInModel.Any() || notTypicalEtageRooms.Any())
                                    {
                                        // The transaction name is a localized string looked up by
                                        // key.
                                        using var transaction = new Transaction(RevitInterop.Document, ModPlusAPI.Language.GetItem("h22"));
                                        transaction.Start();
                                        // WarningSwallower is attached to this transaction before
                                        // any data is filled.
                                        WarningSwallower.Set(transaction); // для скрытия предупреждений
                                        // Flats on the typical floors themselves are filled and
                                        // computed normally, because their values are later copied
                                        // to the matching levels.
                                        foreach (var flat in FillDataByRoomMatrix(flatComputeService, typicalRoomsInModel, filter))
                                        {
                                            flats.Add(flat);
                                        }

                                        // Both fill calls share one transaction, so both sets of
                                        // changes commit together.
                                        foreach (var flat in FillDataByRoomMatrix(flatComputeService, notTypicalEtageRooms, filter))
                                        {
                                            flats.Add(flat);
                                        }

                                        // Committing here is needed because ComputeAreas opens its
                                        // own Transaction, and Revit allows only one open
                                        // Transaction per document at a time.
                                        transaction.Commit();
                                    }

                                    // Расчитываем площади квартир временных литеражей
                                    ComputeAreas(flatComputeService, flats);

                                    // Flats on typical-floor levels are collected without matrix
                                    // filling or area computing, since their values come from the
                                    // typical floors.
                                    var copiedFromTypicalFloorFlats = CollectFlats(
                                            typicalEtageRooms,
                                            CollectFlatsIn,
                                            false,
                                            filter,
                                            false,
                                            MainContext.Configuration.Settings.ComputeAreasOfLockedFlats)
                                        .ToList();

                                    // The copy transaction is opened only when there are rooms on
                                    // typical-floor levels.
                                    if (typicalEtageRooms.Any())
                                    {
                                        using Transaction transaction = new Transaction(RevitInterop.Document, ModPlusAPI.Language.GetItem("h183"));
                                        transaction.Start();

                                        // копируем все параметры из типовых этажей
                                        flatComputeService.CopyParametersFromTypicalFloorFlats(copiedFromTypicalFloorFlats, typicalRooms, typicalFloorTable);

                                        // The copied parameter values must be committed before
                                        // ReadAreas reads them back.
                                        transaction.Commit();
                                    }

                                    // Для типовых этажей не считаем площади. Уже расчитаны, применяем
                                    foreach (var flat in copiedFromTypicalFloorFlats)
                                    {
                                        // ReadAreas loads the area values written by the copy into
                                        // each in-memory flat.
                                        flat.ReadAreas();
                                    }

                                    // Computed and copied flats are merged into one list before
                                    // sorting.
                                    flats.AddRange(copiedFromTypicalFloorFlats);

                                    // Flats are ordered by level name with OrdinalStringComparer,
                                    // then by Id, so the displayed order does not depend on
                                    // collection order.
                                    foreach (var flat in
                                        flats
                                            .OrderBy(f => f.Level.Name, new OrdinalStringComparer())
                                            .ThenBy(f => f.Id))
                                    {
                                        // Items are added one at a time to the existing Flats
                                        // collection, which was cleared at the start of the run.
                                        Flats.Add(flat);
                                    }
                                }
                                else
                                {
                                    // When preSelectedRooms is null, all placed rooms of the
                                    // CollectFlatsIn scope are used. Otherwise the given rooms are
                                    // used as they are, without the IsPlaced check.
                                    var rooms = preSelectedRooms is null
                                        ? ElementSelectorService.GetRooms(CollectFlatsIn, true, filter)
                                            .Select(r => new RoomWrapper(r))
                                            .Where(r => r.IsPlaced)
                                            .ToList()
                                        : preSelectedRooms.ToList();

                                    // Разделяем помещения на типовые и не типовые
                                    var typicalEtageRooms = new List<RoomWrapper>();
                                    // Same split by typical-floor level as in the Model branch,
                                    // applied to the rooms chosen above.
                                    var notTypicalEtageRooms = new List<RoomWrapper>();
                                    // Any room whose level matches a non-error entry goes to
                                    // typicalEtageRooms.
                                    foreach (var room in rooms)
                                    {
                                        // Only existence of a matching entry matters here.
                                        var typicalFloor = typicalFloorTable.Entries.Where(e => !e.HasError)
                                            .FirstOrDefault(e => room.Level.IsMatch(e.Floor));
                                        if (typicalFloor != null)
                                            typicalEtageRooms.Add(room);
                                        else
                                            notTypicalEtageRooms.Add(room);
                                    }

                                    // Развести мультиуровневые квартиры, если таковые имеются на типовых этажах
                                    structureChanged |= UnmergeMultilevelFlats(typicalEtageRooms);

                                    // Unlike the Model branch, typical-floor source rooms are not
                                    // filled here, so only non-typical flats are computed.
                                    var flats = new List<Flat>();

                                    // Заполняем данные для квартир (расчитываем площади позднее)
                                    if (notTypicalEtageRooms.Any())
                                    {
                                        // The fill transaction is opened only when there are
                                        // non-typical rooms.
                                        using var transaction = new Transaction(RevitInterop.Document, ModPlusAPI.Language.GetItem("h22"));
                                        transaction.Start();
                                        // WarningSwallower is attached before filling, as in the
                                        // other fill transactions.
                                        WarningSwallower.Set(transaction); // для скрытия предупреждений
                                        // Matrix filling runs only for rooms on non-typical
                                        // levels.
                                        foreach (var flat in FillDataByRoomMatrix(flatComputeService, notTypicalEtageRooms, filter))
                                        {
                                            flats.Add(flat);
                                        }

                                        // Committed before ComputeAreas, which opens its own
                                        // transaction.
                                        transaction.Commit();
                                    }

                                    // Расчитываем площади квартир временных литеражей
                                    ComputeAreas(flatComputeService, flats);

                                    // Typical-level flats are collected without filling, and they
                                    // get their values from the typical floors below.
                                    var copiedFromTypicalFloorFlats = CollectFlats(
                                            typicalEtageRooms,
                                            CollectFlatsIn,
                                            false,
                                            filter,
                                            false,
                                            MainContext.Configuration.Settings.ComputeAreasOfLockedFlats)
                                        .ToList();

                                    // The copy transaction is skipped when no rooms lie on
                                    // typical-floor levels.
                                    if (typicalEtageRooms.Any())
                                    {
                                        using Transaction transaction = new Transaction(RevitInterop.Document, ModPlusAPI.Language.GetItem("h183"));
                                        transaction.Start();

                                        // копируем все параметры из типовых этажей
                                        flatComputeService.CopyParametersFromTypicalFloorFlats(copiedFromTypicalFloorFlats, typicalRooms, typicalFloorTable);

                                        // Committed so ReadAreas sees the copied values.
                                        transaction.Commit();
                                    }

                                    // Для типовых этажей не считаем площади. Уже расчитаны, применяем
                                    foreach (var flat in copiedFromTypicalFloorFlats)
                                    {
                                        // Reads back the copied area values into the flat objects.
                                        flat.ReadAreas();
                                    }

                                    // Merged list is sorted the same way as in the Model branch.
                                    flats.AddRange(copiedFromTypicalFloorFlats);
                                    // Sorted by level name ordinally, then by Id.
                                    foreach (var flat in
                                        flats
                                            .OrderBy(f => f.Level.Name, new OrdinalStringComparer())
                                            .ThenBy(f => f.Id))
                                    {
                                        // Adds each sorted flat to the cleared Flats collection.
                                        Flats.Add(flat);
                                    }
                                }
                            }
                            else
                            {
                                // Without typical floors, all flats are collected, filled and
                                // sorted within one transaction.
                                using (var transaction = new Transaction(RevitInterop.Document, ModPlusAPI.Language.GetItem("h22")))
                                {
                                    transaction.Start();
                                    // WarningSwallower is attached before filling, as in the
                                    // typical-floor branches.
                                    WarningSwallower.Set(transaction); // для скрытия предупреждений
                                    // preSelectedRooms may be null here, in which case it is
                                    // passed on to CollectFlats through FillDataByRoomMatrix
                                    // unchanged.
                                    foreach (var flat in FillDataByRoomMatrix(flatComputeService, preSelectedRooms, filter)
                                        .OrderBy(f => f.Level.Name, new OrdinalStringComparer())
                                        .ThenBy(f => f.Id))
                                    {
                                        // Flats are added already sorted by level name and Id.
                                        Flats.Add(flat);
                                    }

                                    // Committed before ComputeAreas opens its own transaction.
                                    transaction.Commit();
                                }

                                // Расчитаем все площади заново, т.к. для попавших в список квартир могут быть заданы ручные настройки.
                                // Поэтому все площади квартир должны быть пересчитаны
                                ComputeAreas(flatComputeService, Flats.ToList());
                            }

                            // отменяем запрос пересчета при переключении на вкладку
                            foreach (Flat flat in Flats)
                            {
                                // Resets the flag on every resulting flat, so switching to the tab
                                // does not ask for a recalculation.
                                flat.RoomsCountDecreased = false;
                            }

                            // The end message is shown exactly when the flats list is not visible.
                            IsVisibleFlatsEndMessage = !IsVisibleFlatsList;
                        });

                    // Called after the transaction group has finished.
                    MarkActual();

                    // Passes this context as the source together with whether flat ids were
                    // restructured.
                    MainContext.RegisterFlatsChange(structureChanged, this);

                    // Runs only if the whole delegate got this far.
                    onCompleted?.Invoke();
                }));
        }

        /// <summary>
        /// Подписка на сообщения об изменении выбора в Revit
        /// </summary>
        public void SubscribeSelectionMonitor()
        {
            // Each call adds the handler again, so calls must be paired with
            // UnsubscribeSelectionMonitor to avoid duplicate handling.
            RenbeRia.ModPlus.SelectionMonitor.OnSelectionChanged += SelectionMonitorOnOnSelectionChanged;
        }

        /// <summary>
        /// Отписка от сообщений об изменении выбора в Revit
        /// </summary>
        public void UnsubscribeSelectionMonitor()
        {
            // Removes one subscription of the handler added by SubscribeSelectionMonitor.
            RenbeRia.ModPlus.SelectionMonitor.OnSelectionChanged -= SelectionMonitorOnOnSelectionChanged;
        }

        /// <summary>
        /// Обработчик события ИЗМЕНЕНО ВЫБРАННОЕ НА ДОКУМЕНТЕ
        /// </summary>
        private void SelectionMonitorOnOnSelectionChanged(object sender, ElementSelectionChangedEventArgs e)
        {
            // Builds the set of flat ids that own at least one selected room.
            HashSet<int> flatIds = new HashSet<int>();
            foreach (Room room in e.SelectedElementIds
                         .Select(e.Document.GetElement)
                         .OfType<Room>())
            {
                // The FlatId parameter is read as a double and truncated to an integer, so 12.0
                // becomes 12. Values of zero or below are treated as no flat.
                int flatId = (int)room.GetParameterDoubleValue(ParameterKeyName.FlatId);
                if (flatId > 0)
                    flatIds.Add(flatId);
            }
            // Every flat is updated, so flats whose rooms were deselected lose IsSelected as well.
            foreach (Flat flat in Flats)
            {
                flat.IsSelected = flatIds.Contains(flat.Id);
            }
        }

        /// <summary>
        /// Collects flats for the given rooms and fills each from the current room matrix. Every
        /// caller invokes it inside an open transaction.
        /// </summary>
        private List<Flat> FillDataByRoomMatrix(FlatComputeService flatComputeService, IReadOnlyCollection<RoomWrapper> preSelectedRooms, ElementApplyFilter filter)
        {
            var result = new List<Flat>();
            foreach (var flat in CollectFlats(
                        preSelectedRooms,
                        CollectFlatsIn,
                        false,
                        filter,
                        false,
                        MainContext.Configuration.Settings.ComputeAreasOfLockedFlats))
            {
                // Each flat is kept in the result whether or not it has problems.
                result.Add(flat);
                // Old FlatCompute problem messages are cleared first, so a rerun does not keep
                // stale messages.
                flat.ProblemMessages.RemoveWhere(p => p.Type == ProblemMessageType.FlatCompute);
            }

            // Skips the matrix fill loop when no flats were collected.
            if (result.Any())
            {
                foreach (Flat flat in result)
                {
                    // Every collected flat is filled from the entries of the current room matrix.
                    flatComputeService.FillByMatrix(
                        flat,
                        MainContext.Configuration.CurrentRoomMatrix.Entries);
                }
            }

            // An empty list is returned when CollectFlats yields nothing.
            return result;
        }

        /// <summary>
        /// Opens its own transaction, so it must be called only when no other Transaction is open.
        /// An empty list opens none.
        /// </summary>
        private void ComputeAreas(FlatComputeService flatComputeService, List<Flat> flats)
        {
            if (flats.Any())
            {
                using var ta = new Transaction(RevitInterop.Document, ModPlusAPI.Language.GetItem("h23"));
                ta.Start();
                foreach (Flat flat in flats)
                {
                    // Areas are computed for each flat before typification, which runs only when
                    // PerformTypification is set.
                    flatComputeService.ComputeAreas(flat, false);
                    if (MainContext.Configuration.Settings.PerformTypification)
                        flatComputeService.SetType(
                            flat,
                            MainContext.Configuration.CurrentFlatTypeTable.Entries);
                }

                // Area and type changes for all flats are committed together.
                ta.Commit();
            }
        }

        /// <summary>
        /// Развести мультиуровневые квартиры
        /// </summary>
        /// <param name="rooms">Помещения, над которыми пытаются объединиться мультиуровневые квартиры</param>
        private bool UnmergeMultilevelFlats(List<RoomWrapper> rooms)
        {
            // Finds multilevel flats among the given rooms. No parameter filter is applied, so
            // every such flat is found.
            var mf = CollectFlats(rooms, CollectFlatsIn, false, null, false, MainContext.Configuration.Settings.ComputeAreasOfLockedFlats)
                .Where(f => f.IsMultilevel).ToList();
            // Nothing is written and false is returned when there are no multilevel flats.
            if (mf.Any())
            {
                using Transaction transaction = new Transaction(RevitInterop.Document, "Unmerge multilevel flats");
                transaction.Start();

                // Each multilevel flat has its LevelsCount set to 1, then its rooms on all levels
                // after the first group get new flat ids.
                foreach (var flat in mf)
                {
                    // сразу меняем
                    // Количество уровней
                    flat.SetParameterValue(ParameterKeyName.LevelsCount, 1);

                    // Новые id
                    foreach (var roomGroup in flat.Rooms.GroupBy(r => r.Level.Name).Skip(1))
                    {
                        // The first level group, in the order rooms appear, keeps the original id.
                        // For each later group, ids already used for that group's rooms are
                        // fetched.
                        var used = ElementSelectorService.GetUsedFlatIds(roomGroup.Select(r => r.Id).ToList());
                        // Searches upward from 1 for the smallest id not in the used set. For
                        // example, with used ids {1, 2, 4}, Add fails for 1 and 2 and succeeds for
                        // 3.
                        int newId = 1;
                        while (used.Add(newId) is false)
                            newId++;

                        // назначаем
                        foreach (var roomWrapper in roomGroup)
                        {
                            // Every room of the group gets the same new id, so each level group
                            // becomes its own flat.
                            roomWrapper.SetParameterValue(ParameterKeyName.FlatId, newId);
                        }
                    }
                }

                transaction.Commit();

                // True tells CalculateFlats that flat ids were restructured.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hides the main window while the user picks rooms, then shows it modeless again. Only
        /// rooms passing the RoomSelectionFilter can be picked.
        /// </summary>
        private List<RoomWrapper> PickRooms(ElementApplyFilter filter)
        {
            var rooms = new List<RoomWrapper>();
            try
            {
                Command.Win.Hide();
                IList<Reference> pickedRooms = RevitInterop.UiDocument.Selection.PickObjects(
                    ObjectType.Element,
                    new RoomSelectionFilter(filter));
                foreach (Reference reference in pickedRooms)
                {
                    // References that do not resolve to a Room are skipped.
                    if (RevitInterop.Document.GetElement(reference) is Room room)
                        rooms.Add(new RoomWrapper(room));
                }

                // The window is also reshown in the finally block, so it comes back after a cancel
                // or an error too.
                RenbeRia.ModPlus.ShowModeless(Command.Win);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // ignore
            }
            catch (Exception exception)
            {
                // A cancel is ignored silently, while any other error is shown and the rooms
                // collected so far are returned.
                ExceptionBox.ShowInExceptionBox(exception);
            }
            finally
            {
                RenbeRia.ModPlus.ShowModeless(Command.Win);
            }

            // An empty list is returned after a cancel.
            return rooms;
        }

        /// <summary>
        /// Removes rooms with a flat functional purpose when the setting asks for it, then computes
        /// the rounded area of each remaining room in one transaction and lists them in
        /// RoundedAreaRooms.
        /// </summary>
        private void CalculateRoundedArea(List<RoomWrapper> rooms)
        {
            // The previous results are cleared even when the method returns early with a message.
            RoundedAreaRooms.Clear();
            if (MainContext.Configuration.Settings.RoundedAreaIgnoreCurrentFunctionalPurpose)
            {
                // Iterates backwards so that RemoveAt does not shift items that are still to be
                // checked.
                for (int i = rooms.Count - 1; i >= 0; i--)
                {
                    // This removal changes the caller's list in place.
                    if (rooms[i].IsFlatFunctionalPurpose(MainContext.Configuration.Settings))
                        rooms.RemoveAt(i);
                }
            }

            // With no rooms left, a message is shown and no Revit work is started.
            if (rooms.Any() is false)
            {
                DialogManager.ShowMessageAsync(MainContext.MainWindow, ModPlusAPI.Language.GetItem("msg61"));
                return;
            }

            // The service is created before the event runs and is captured by the delegate.
            var flatComputeService = new FlatComputeService(MainContext.Configuration.Settings);
            RevitInterop.RevitEvent.Run(
                () => SafeExecute.Execute(
                () =>
                {
                    using var tr = new Transaction(RevitInterop.Document, ModPlusAPI.Language.GetItem("h23"));
                    // All rounded-area writes go into this single transaction.
                    tr.Start();
                    foreach (var room in rooms)
                    {
                        // Old FlatCompute problems are removed so that only problems from this
                        // calculation remain.
                        room.ProblemMessages.RemoveAll(p => p.Type == ProblemMessageType.FlatCompute);
                        flatComputeService.ComputeRoundedArea(room);
                        // Each room is listed after its rounded area is computed.
                        RoundedAreaRooms.Add(room);
                    }

                    tr.Commit();
                    // False reports that no flat structure changed, only values.
                    MainContext.RegisterFlatsChange(false);
                }));
        }

        /// <summary>
        /// Runs the action inside a transaction group named from the plugin's localized name and a
        /// localized key.
        /// </summary>
        private void InvokeInTransactionGroup(Action action)
        {
            using TransactionGroup group = new TransactionGroup(RevitInterop.Document, $"{ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance)}: {ModPlusAPI.Language.GetItem("h23")}");
            group.Start();
            action.Invoke();
            // Assimilate merges all transactions committed inside the group into one undoable
            // operation.
            group.Assimilate();
        }
    }
}
