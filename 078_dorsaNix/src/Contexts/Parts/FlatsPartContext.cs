using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using JetBrains.Annotations;
using ModPlusAPI;
using ModPlusAPI.Exceptions;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using dorsaNix.Enums;
using dorsaNix.Models;
using dorsaNix.Services;
using dorsaNix.Utils;

namespace dorsaNix.Contexts.Parts
{
    /// <summary>
    /// Базовый контекст для вкладок со списком квартир (расчёт, блокированные).
    /// </summary>
    internal abstract class FlatsPartContext : BasePartContext
    {
        private int _structureVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlatsPartContext"/> class.
        /// </summary>
        /// <param name="mainContext">Контекст главного окна</param>
        protected FlatsPartContext(MainContext mainContext)
            : base(mainContext)
        {
            Flats = new ObservableCollection<Flat>();
            // Both visibility properties are re-announced on any change because they derive from
            // the collection; adding a flat hides the end-of-list message, while removals leave it
            // as it was.
            Flats.CollectionChanged += (_, e) =>
            {
                OnPropertyChanged(nameof(IsVisibleFlatsList));
                OnPropertyChanged(nameof(IsVisibleFlatsEndMessage));
                if (e.Action == NotifyCollectionChangedAction.Add)
                    IsVisibleFlatsEndMessage = false;
            };
        }

        /// <summary>
        /// Квартиры
        /// </summary>
        [ItemNotNull]
        public ObservableCollection<Flat> Flats { get; }

        /// <summary>
        /// Видимость списка квартир
        /// </summary>
        public bool IsVisibleFlatsList => Flats.Any();

        /// <summary>
        /// Видимость сообщения "Это конец списка"
        /// </summary>
        public bool IsVisibleFlatsEndMessage
        {
            get => _isVisibleFlatsEndMessage;
            set
            {
                // Equal values return early so bindings get no change notice when nothing changed.
                if (_isVisibleFlatsEndMessage == value)
                    return;
                _isVisibleFlatsEndMessage = value;
                OnPropertyChanged(nameof(IsVisibleFlatsEndMessage));
            }
        }

        /// <summary>
        /// Данные в списке устарели (изменилась схема квартиры)?
        /// </summary>
        public bool IsDataOutdated
        {
            get => _isDataOutdated;
            protected set
            {
                // Equal values return early so no redundant change notice is raised.
                if (_isDataOutdated == value)
                    return;
                _isDataOutdated = value;
                OnPropertyChanged(nameof(IsDataOutdated));
            }
        }

        /// <summary>
        /// Обновить список (обновить значения и проверить структуру квартир)
        /// </summary>
        public void RefreshData()
        {
            SafeExecute.Execute(() =>
            {
                // Materialized once so the emptiness check and the refresh loop see the same set;
                // an empty list skips the version comparison and simply counts as up to date.
                var displayedFlats = GetDisplayedFlats().ToList();
                if (!displayedFlats.Any())
                {
                    MarkActual();
                    return;
                }

                // Compare before overwriting: the stored version must be taken up to date here, so
                // a later refresh with no new structure change does not flag outdated again.
                var wasVersionChange = _structureVersion != MainContext.FlatsStructureVersion;
                _structureVersion = MainContext.FlatsStructureVersion;

                var dataFromRoomParameters = true;

                // Every flat is refreshed even after one fails, so values stay current for the
                // rest; a single false result is enough to flag the whole list as outdated.
                foreach (var flat in displayedFlats)
                {
                    if (!flat.RefreshFromModel())
                        dataFromRoomParameters = false;
                }

                // Subclasses are told values changed before the outdated flag is raised, so their
                // handling always sees refreshed values first.
                OnValuesRefreshed();

                if (wasVersionChange || !dataFromRoomParameters)
                    OnStructureOutdated();
            });
        }

        /// <summary>
        /// Отметить данные актуальными
        /// </summary>
        public void MarkActual()
        {
            _structureVersion = MainContext.FlatsStructureVersion;
            IsDataOutdated = false;
        }

        /// <summary>
        /// Отметить данные актуальными как конечный автомат - только при постоянной версии, то есть только после пересчётов
        /// </summary>
        /// <param name="previousVersion">Версия на момент операции</param>
        public void MarkActualIfWas(int previousVersion)
        {
            // Only clears the outdated flag when no refresh recorded a newer structure version
            // since the operation began; e.g. started at 5, a refresh moved it to 6, so the list
            // stays outdated.
            if (_structureVersion == previousVersion)
                MarkActual();
        }

        /// <summary>
        /// Команда выбора квартиры (из списка)
        /// </summary>
        [NotNull]
        public ICommand ShowFlatCommand
        {
            get
            {
                // A new command object is built on each read of the property.
                return new RelayCommand<Flat>(flat =>
                {
                    try
                    {
                        // The same id list drives both selection and zoom, so the view shows
                        // exactly what gets selected.
                        var elementIds = flat
                            .GetRooms()
                            .Select(r => r.Id)
                            .ToList();
                        RevitInterop.UiDocument.Selection.SetElementIds(elementIds);
                        RevitInterop.UiDocument.ShowElements(elementIds);
                    }
                    catch (Exception exception)
                    {
                        // Any failure in selecting or showing is reported to the user rather than
                        // thrown out of the command.
                        ExceptionBox.ShowInExceptionBox(new UserException(exception.Message, true));
                    }
                });
            }
        }

        /// <summary>
        /// Попытаться удалить квартиру из списка
        /// </summary>
        /// <param name="flatId">Id квартиры</param>
        /// <returns>Если истина - квартира была удалена из списка</returns>
        public virtual bool TryRemoveFlat(int flatId)
        {
            // Returning right after Remove is required: continuing to enumerate a modified
            // collection would throw. Only the first flat with that id is removed.
            foreach (var flat in Flats)
            {
                if (flat.Id == flatId)
                {
                    Flats.Remove(flat);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Собрать квартиры
        /// </summary>
        /// <param name="preSelectedRooms">Предварительно выбранные помещения (обычно для обновления ссылок при повторном расчёте)</param>
        /// <param name="viewOrModel">Где брать помещения?</param>
        /// <param name="readAreasFromRoomParameters">Запросить площади квартиры из параметров помещения (иначе считать на основе примитивов, на данный момент - программный расчёт). Для диалогов вроде "заблокированные" - не нужно.</param>
        /// <param name="roomFilter">Настройка фильтра по параметру</param>
        /// <param name="allFunctionalPurpose">Признак включения всех помещений, независимо от функционального назначения</param>
        /// <param name="getLocked">Признак получения заблокированных квартир</param>
        /// <returns>Список квартир</returns>
        [ItemNotNull]
        [NotNull]
        protected IEnumerable<Flat> CollectFlats(
            [CanBeNull] IReadOnlyCollection<RoomWrapper> preSelectedRooms,
            ViewOrModel viewOrModel,
            bool readAreasFromRoomParameters,
            [CanBeNull] RenbeRia.Utils.ElementApplyFilter roomFilter,
            bool allFunctionalPurpose,
            bool getLocked)
        {
            // Results are lazy; nothing is read from the model until the caller enumerates them,
            // and each enumeration queries again.
            if (preSelectedRooms == null)
            {
                // Rooms with no location are dropped before wrapping. Grouping is by the flat id
                // parameter truncated to int; key 0 marks rooms not assigned to a flat and is
                // excluded.
                foreach (var roomGroup in ElementSelectorService
                             .GetRooms(viewOrModel, true, roomFilter)
                             .Where(r => r.Location != null)
                             .Select(r => new RoomWrapper(r))
                             .Where(r => allFunctionalPurpose || r.IsFlatFunctionalPurpose(MainContext.Configuration.Settings))
                             .Where(r => getLocked || !r.Locked)
                             .GroupBy(r => (int)r.GetParameterDoubleValue(ParameterKeyName.FlatId))
                             .Where(g => g.Key != 0))
                {
                    // Rooms of the same flat on other levels are added after the grouped rooms,
                    // with the grouped ids passed so they are not taken twice.
                    var flat = new Flat { Id = roomGroup.Key };
                    flat.AddRange(roomGroup);

                    // Добавим помещения из запелененных уровней
                    flat.AddRange(ElementSelectorService.GetRoomsForFlat(roomGroup.Key, roomGroup.Select(r => r.Id).ToList()));

                    // Считаем площади
                    if (readAreasFromRoomParameters)
                        flat.ReadAreas();

                    // Runs after all rooms, including other-level ones, are in the flat, since it
                    // depends on the full room set.
                    flat.FillMessedRoomsIfMultilevel();

                    yield return flat;
                }
            }
            else
            {
                // Pre-selected rooms are filtered in memory by the same rules; a null or empty
                // filter accepts every room.
                foreach (var roomGroup in preSelectedRooms
                             .Where(r =>
                             {
                                 if (roomFilter == null || roomFilter.IsEmpty())
                                     return true;

                                 return roomFilter.IsMatch(r.SourceRoom);
                             })
                             .Where(r => allFunctionalPurpose || r.IsFlatFunctionalPurpose(MainContext.Configuration.Settings))
                             .Where(r => getLocked || !r.Locked)
                             .GroupBy(r => (int)r.GetParameterDoubleValue(ParameterKeyName.FlatId))
                             .Where(g => g.Key != 0))
                {
                    var flat = new Flat { Id = roomGroup.Key };
                    flat.AddRange(roomGroup);

                    // Добавим помещения из запелененных уровней
                    flat.AddRange(ElementSelectorService.GetRoomsForFlat(roomGroup.Key, roomGroup.Select(r => r.Id).ToList()));

                    // Считаем площади
                    if (readAreasFromRoomParameters)
                        flat.ReadAreas();

                    flat.FillMessedRoomsIfMultilevel();

                    yield return flat;
                }
            }
        }

        /// <summary>
        /// Собрать заблокированные квартиры
        /// </summary>
        /// <param name="preSelectedRooms">Предварительно выбранные помещения (обычно для обновления ссылок при повторном расчёте)</param>
        /// <param name="viewOrModel">Где брать помещения</param>
        /// <returns>Список квартир</returns>
        [ItemNotNull]
        [NotNull]
        protected IEnumerable<Flat> CollectLockedFlats(
            [CanBeNull] IReadOnlyCollection<RoomWrapper> preSelectedRooms,
            ViewOrModel viewOrModel)
        {
            if (preSelectedRooms == null)
            {
                // Unlike collection for calculation, no filter is used and rooms with flat id 0
                // are not excluded, so unassigned locked rooms end up together under id 0.
                foreach (var roomGroup in ElementSelectorService
                             .GetRooms(viewOrModel, true, null)
                             .Where(r => r.Location != null)
                             .Select(r => new RoomWrapper(r))
                             .Where(r => r.Locked)
                             .GroupBy(r => (int)r.GetParameterDoubleValue(ParameterKeyName.FlatId)))
                {
                    // From the model no other-level rooms are added here, while the pre-selected
                    // branch does add them.
                    var flat = new Flat { Id = roomGroup.Key };
                    flat.AddRange(roomGroup);

                    flat.FillMessedRoomsIfMultilevel();

                    yield return flat;
                }
            }
            else
            {
                foreach (var roomGroup in preSelectedRooms
                             .Where(r => r.Locked)
                             .GroupBy(r => (int)r.GetParameterDoubleValue(ParameterKeyName.FlatId)))
                {
                    var flat = new Flat { Id = roomGroup.Key };
                    flat.AddRange(roomGroup);

                    // Добавим помещения из запелененных уровней
                    flat.AddRange(
                        ElementSelectorService.GetRoomsForFlat(roomGroup.Key, roomGroup.Select(r => r.Id).ToList()));

                    flat.FillMessedRoomsIfMultilevel();

                    yield return flat;
                }
            }
        }

        /// <summary>
        /// <para>А какие квартиры отображать в списке?</para>
        /// <para>Обычно - свои <see cref="Flats"/> коллекции,</para>
        /// <para>кроме блокированных - в них <see cref="MainContext.LockedFlatsContext"/></para>
        /// </summary>
        [ItemNotNull]
        [NotNull]
        protected virtual IEnumerable<Flat> GetDisplayedFlats() => Flats;

        /// <summary>
        /// Ссылки скорректированы, значения обновлены
        /// </summary>
        protected virtual void OnValuesRefreshed()
        {
        }

        /// <summary>
        /// Ссылки сброшены и квартира не найдена, либо изменилась структура квартиры или ещё что-то
        /// </summary>
        protected virtual void OnStructureOutdated()
        {
            IsDataOutdated = true;
        }

        /// <summary>
        /// Запросить подтверждение, разрешена ли начальная проверка
        /// </summary>
        protected async Task<bool> IsAllowInitialCheck()
        {
            // Checks run every time before asking, so the result reflects the model at this
            // moment.
            MainContext.InitialCheckPartContext.CheckAll();

            if (MainContext.InitialCheckPartContext.HasProblems)
            {
                var result = await DialogManager.ShowMessageAsync(
                    Command.Win,
                    Language.GetItem("msg70"),
                    null,
                    MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("yes"),
                        NegativeButtonText = Language.GetCommonItem("no"),
                    });

                // Only an explicit "no" blocks; any other dialog result lets the check go ahead.
                if (result == MessageDialogResult.Negative)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Очистить параметры квартир (для переданных помещений)
        /// </summary>
        /// <param name="rooms">Помещения для очистки</param>
        /// <param name="settings">Текущие настройки</param>
        /// <returns>Список id квартир, от которых удалили одноимённые параметры</returns>
        [NotNull]
        [ItemNotNull]
        protected IEnumerable<int> ClearFlatParameters(
            [ItemNotNull] [NotNull] IEnumerable<RoomWrapper> rooms,
            [NotNull] Settings settings)
        {
            foreach (var room in rooms)
            {
                // skip if locked
                if (room.Locked)
                    continue;

                // skip if already "Квартира" or "Площадь квартиры"
                if (room.IsAllowableFunctionalPurpose(settings))
                    continue;

                // skip if will "Clear with functional purpose" and current not a flat
                if (settings.ClearFlatParametersVariant ==
                    ClearFlatParametersVariant.ClearWithFunctionalPurpose &&
                    !room.IsFlatFunctionalPurpose(settings))
                    continue;

                // A room with no flat id value yields 0, so callers can receive 0 and duplicate
                // ids, one per room.
                var flatId = 0;
                if (room.ParameterHasValue(ParameterKeyName.FlatId))
                    flatId = (int)room.GetParameterDoubleValue(ParameterKeyName.FlatId);

                // The id is yielded before parameters are cleared, because clearing would erase
                // the flat id; each room is cleared only when the caller asks for the next item,
                // so the sequence must be fully enumerated for all rooms to be cleared.
                yield return flatId;

                room.ClearParameters(settings.UseBuiltinParameterForRoomNumber);
            }
        }

        /// <summary>
        /// Блокировать квартиры
        /// </summary>
        /// <param name="flats">Квартиры</param>
        /// <param name="showNotification">Отобразить уведомление об успешной блокировке</param>
        protected void LockFlats(List<Flat> flats, bool showNotification)
        {
            SafeExecute.Execute(() =>
            {
                // Model changes must run through the Revit event so the transaction executes in
                // the Revit API context rather than the dialog's thread.
                RevitInterop.RevitEvent.Run(() => SafeExecute.Execute(() =>
                {
                    // The current locked list is copied before the transaction so newly locked
                    // flats can be merged with it and re-sorted.
                    var newLockedFlats = new List<Flat>(MainContext.LockedFlatsContext.Flats);

                    using (var transaction = new Transaction(
                               RevitInterop.Document,
                               Language.GetPluginLocalName(ModPlusConnector.Instance) + ": " + Language.GetItem("h164")))
                    {
                        transaction.Start();

                        // Each flat is taken out of both the collector and compute lists so it
                        // appears only in the locked list.
                        foreach (var flat in flats)
                        {
                            flat.Lock();
                            MainContext.FlatsCollectorContext.TryRemoveFlat(flat.Id);
                            MainContext.FlatsComputeContext.TryRemoveFlat(flat.Id);
                            newLockedFlats.Add(flat);
                        }

                        transaction.Commit();
                    }

                    // The locked list is rebuilt after commit, sorted by level name with an
                    // ordinal comparer, so the new flats take their place in level order instead
                    // of being appended.
                    MainContext.LockedFlatsContext.Flats.Clear();

                    foreach (var flat in newLockedFlats.OrderBy(f => f.Level.Name, new OrdinalStringComparer()))
                    {
                        MainContext.LockedFlatsContext.Flats.Add(flat);
                    }

                    // Called after the lists are rebuilt, so the structure change is recorded
                    // against the final state.
                    MainContext.RegisterFlatsChange(false);

                    if (showNotification)
                        MainContext.MainWindow.ShowNotification(Language.GetItem("msg55"), NotificationPosition.Bottom);
                }));
            });
        }

        private bool _isVisibleFlatsEndMessage;
        private bool _isDataOutdated;
    }
}
