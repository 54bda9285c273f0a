/*
 * Models a flat as a set of RoomWrapper rooms that share one functional purpose. Flat-wide values
 * are kept in parameters written identically to every room. Rooms enter through Add, which rejects
 * duplicates by Id and rooms of another purpose. Number and FlatType read from the first room and
 * write to all rooms; ReadAreas reads areas from the first room and SetAreas writes them to all.
 * RefreshFromModel re-validates the rooms against the model and reloads cached values. Check,
 * selection and lock state serve the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;
using dorsaNix.Enums;
using dorsaNix.Services;
using dorsaNix.Utils;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models
{
    /// <summary>
    /// Квартира
    /// </summary>
    public class Flat : ObservableObject
    {
        /// <summary>
        /// This is the single backing list for the rooms. Rooms and GetRooms both expose this same
        /// instance, so changes made through GetRooms skip the checks in Add and raise no RoomCount
        /// notification.
        /// </summary>
        private readonly ObservableCollection<RoomWrapper> _rooms;
        private string _number;
        /// <summary>
        /// Flats start checked, so a new flat stays checked until cleared.
        /// </summary>
        private bool _isChecked = true;
        private int _id;
        private double _livingArea;
        private double _flatArea;
        private double _totalArea;
        private double _totalAreaWithoutFactor;
        private double _unheatedRoomsArea;
        private double _unheatedRoomsAreaWithFactor;
        private string _housing;
        private string _section;

        /// <summary>
        /// Инициализирует новый экземпляр класса
        /// </summary>
        public Flat()
        {
            _rooms = new ObservableCollection<RoomWrapper>();
            // Wrapping the same list lets views see additions and removals live without being able
            // to change them.
            Rooms = new ReadOnlyObservableCollection<RoomWrapper>(_rooms);
            // A set, so a message already present is not added twice, under ProblemMessage's own
            // equality.
            ProblemMessages = new HashSet<ProblemMessage>();
            ClassificationResults = new Dictionary<string, string>();
        }

        /// <summary>
        /// Комнаты квартиры
        /// </summary>
        public ReadOnlyObservableCollection<RoomWrapper> Rooms { get; }

        /// <summary>
        /// Id квартиры
        /// </summary>
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;
                _id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Количество комнат в квартире без учета типа помещения
        /// </summary>
        public int RoomCount => _rooms.Count;

        /// <summary>
        /// Функциональное назначение - подтягивается из помещения
        /// </summary>
        public string FunctionalPurpose { get; private set; }

        /// <summary>
        /// Кол-во комнат / жилых помещений
        /// </summary>
        public string RoomCountWithLiving
        {
            get
            {
                // Shows the total room count and, in brackets, the number of rooms typed Living: 5
                // rooms with 3 living gives "5 (3)".
                if (_rooms.Count == 0)
                    return "0 (0)";
                return string.Format(
                    "{0} ({1})",
                    _rooms.Count,
                    _rooms.Count(r => r.RoomType == RoomType.Living));
            }
        }

        /// <summary>
        /// Уровень - берем только первый уровень
        /// </summary>
        public LevelWrapper Level => _rooms.Where(r => r.Level != null).OrderBy(r => r.Level.Elevation).FirstOrDefault()?.Level;

        /// <summary>
        /// Сообщения об ошибках - используется для формирования списка ошибок анализа
        /// </summary>
        public HashSet<ProblemMessage> ProblemMessages { get; }

        /// <summary>
        /// Backing field of IsVisibleNoAreaCalculatedAlert; its setter notifies only on a real
        /// change.
        /// </summary>
        private bool _isVerySmallException;
        public bool IsVisibleNoAreaCalculatedAlert
        {
            get => _isVerySmallException;
            set
            {
                if (_isVerySmallException == value)
                    return;
                _isVerySmallException = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Список сообщений об ошибках объединенный c '\r\n'
        /// </summary>
        public string ProblemMessagesString
        {
            // Joins each message's ToString with the platform newline; an empty set gives an empty
            // string.
            get { return string.Join(Environment.NewLine, ProblemMessages); }
        }

        /// <summary>
        /// Жилая площадь квартиры
        /// </summary>
        public double LivingArea
        {
            // The stored value stays unrounded, and reads are rounded to 4 decimals. The private
            // setter skips changes under 0.001, so a change from 40.1234 to 40.1238 is neither
            // stored nor announced. All six area properties follow this pattern and are set only
            // by ReadAreas and SetAreas.
            get => Math.Round(_livingArea, 4);
            private set
            {
                if (Math.Abs(_livingArea - value) < 0.001)
                    return;
                _livingArea = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Площадь квартиры
        /// </summary>
        public double FlatArea
        {
            get => Math.Round(_flatArea, 4);
            private set
            {
                if (Math.Abs(_flatArea - value) < 0.001)
                    return;
                _flatArea = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Общая площадь квартиры
        /// </summary>
        public double TotalArea
        {
            get => Math.Round(_totalArea, 4);
            private set
            {
                if (Math.Abs(_totalArea - value) < 0.001)
                    return;
                _totalArea = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Общая площадь квартиры без коэф.
        /// </summary>
        public double TotalAreaWithoutFactor
        {
            get => Math.Round(_totalAreaWithoutFactor, 4);
            private set
            {
                if (Math.Abs(_totalAreaWithoutFactor - value) < 0.001)
                    return;
                _totalAreaWithoutFactor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Площадь неотапливаемых помещений без коэф.
        /// </summary>
        public double UnheatedRoomsArea
        {
            get => Math.Round(_unheatedRoomsArea, 4);
            private set
            {
                if (Math.Abs(_unheatedRoomsArea - value) < 0.001)
                    return;
                _unheatedRoomsArea = value;
                OnPropertyChanged();
            }
        }

        public double UnheatedRoomsAreaWithFactor
        {
            get => Math.Round(_unheatedRoomsAreaWithFactor, 4);
            private set
            {
                if (Math.Abs(_unheatedRoomsAreaWithFactor - value) < 0.001)
                    return;
                _unheatedRoomsAreaWithFactor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Тип квартиры - по первой комнате
        /// При изменении значения - оно записывается для всех комнат
        /// </summary>
        public string FlatType
        {
            // With no rooms, the type reads as empty.
            get => _rooms.Any() ? _rooms.First().GetParameterValueString(ParameterKeyName.FlatType) : string.Empty;
            set
            {
                // Writes to every room and notifies even when the value is unchanged or there are
                // no rooms.
                foreach (RoomWrapper room in _rooms)
                {
                    room.SetParameterValue(ParameterKeyName.FlatType, value);
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Жилой дом
        /// </summary>
        public string Housing
        {
            get => _housing;
            set
            {
                if (_housing == value)
                    return;
                _housing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Секция
        /// </summary>
        public string Section
        {
            get => _section;
            set
            {
                if (_section == value)
                    return;
                _section = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Номер квартиры - читается из комнаты, записывается для всех комнат
        /// </summary>
        public string Number
        {
            get
            {
                // Read lazily from the first room's App.NumerateTargetParameter and then cached. A
                // later change in the model is not seen until RefreshFromModel clears the cache.
                // With no rooms, the cache stays null and the property reads as empty.
                if (_number == null && _rooms.Any())
                {
                    _number = _rooms.First().GetParameterValueString(App.NumerateTargetParameter);
                }

                return _number ?? string.Empty;
            }
            set
            {
                if (_number == value)
                    return;
                // The cache and every room's parameter get the new value together, so the next
                // read needs no model access.
                _number = value;
                foreach (RoomWrapper room in _rooms)
                {
                    room.SetParameterValue(App.NumerateTargetParameter, value);
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Входная дверь
        /// </summary>
        public EntranceDoor EntranceDoor { get; set; }

        /// <summary>
        /// Флаг для списка окна
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Уровень совпадения помещений с заданным типом
        /// </summary>
        public int MatchLevel { get; set; }

        /// <summary>
        /// Расстояние до начальной квартиры
        /// </summary>
        public double DistanceToStartFlat { get; set; }

        /// <summary>
        /// Заблокированность квартиры - все комнаты квартиры заблокированы
        /// </summary>
        public bool Locked => _rooms.All(r => r.Locked);

        /// <summary>
        /// Свойство, определяющее - является ли квартира многоуровневой
        /// </summary>
        public bool IsMultilevel => _rooms.Any(r => r.GetParameterDoubleValue(ParameterKeyName.LevelsCount) > 1);

        private bool _roomsCountDecreased;

        /// <summary>
        /// При сортировке - количество помещений в квартире стало меньше, чем было до сортировки
        /// </summary>
        public bool RoomsCountDecreased
        {
            get => _roomsCountDecreased;
            set
            {
                // There is no equality check here: every assignment raises a notification.
                _roomsCountDecreased = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Результат сортировки
        /// </summary>
        public Dictionary<string, string> ClassificationResults { get; }

        /// <summary>
        /// Добавить комнату в квартиру
        /// Невозможно добавить комнату, если среди комнат квартиры уже есть комната с данным ID или функциональное назначение комнаты отличается
        /// При добавлении комнаты - для нее устанавливается текущая квартира
        /// </summary>
        /// <param name="room"></param>
        public bool Add(RoomWrapper room)
        {
            // Duplicates are detected by Id, not by reference, so two wrappers of the same room
            // are still rejected.
            if (_rooms.Any(r => r.Id == room.Id))
                return false;
            // The first room with a non-empty purpose fixes the flat's purpose; if that room's
            // purpose is empty too, the next room gets to set it. A rejection returns false before
            // anything changes.
            if (string.IsNullOrEmpty(FunctionalPurpose))
            {
                FunctionalPurpose = room.FunctionalPurpose;
            }
            else
            {
                if (FunctionalPurpose != room.FunctionalPurpose)
                    return false;
            }

            // The back-reference is set before the room joins the list.
            room.Flat = this;
            _rooms.Add(room);
            OnPropertyChanged(nameof(RoomCount));
            return true;
        }

        /// <summary>
        /// Добавить список помещений в квартиру
        /// </summary>
        /// <param name="rooms"></param>
        public void AddRange(IEnumerable<RoomWrapper> rooms)
        {
            // The results of Add are ignored, so rejected rooms are skipped silently.
            foreach (var room in rooms)
            {
                Add(room);
            }

            OnPropertyChanged(nameof(RoomCount));
        }

        /// <summary>
        /// Получить список помещений
        /// </summary>
        /// <returns></returns>
        public ICollection<RoomWrapper> GetRooms()
        {
            return _rooms;
        }

        public void RemoveRooms(IEnumerable<RoomWrapper> rooms)
        {
            // ToList takes a snapshot first, so passing the flat's own room list does not modify
            // the collection while it is being enumerated. Removed rooms keep their Flat
            // reference.
            foreach (var roomWrapper in rooms.ToList())
            {
                _rooms.Remove(roomWrapper);
            }

            // Every property derived from the room list is re-announced once, after all removals.
            OnPropertyChanged(nameof(RoomCount));
            OnPropertyChanged(nameof(RoomCountWithLiving));
            OnPropertyChanged(nameof(Level));
            OnPropertyChanged(nameof(IsMultilevel));
            OnPropertyChanged(nameof(Locked));
        }

        /// <summary>
        /// Проверка наличия помещения в квартире
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public bool HasRoom(RoomWrapper room)
        {
            // Matches by Id, the same rule Add uses.
            return _rooms.Any(r => r.Id == room.Id);
        }

        /// <summary>
        /// Записать число в параметр комнаты целевым параметром
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        public void SetParameterValue(ParameterKeyName keyName, int value)
        {
            // Each room receives the same value, in keeping with flat-wide values being stored in
            // every room.
            foreach (var room in _rooms)
            {
                room.SetParameterValue(keyName, value);
            }
        }

        /// <summary>
        /// Проверяем, у всех комнат указан тип помещения
        /// </summary>
        /// <returns></returns>
        public bool AllRoomsHasRoomType()
        {
            // An empty flat passes, since All over no rooms is true.
            return _rooms.All(room => !string.IsNullOrEmpty(room.GetParameterValueString(ParameterKeyName.RoomType)));
        }

        /// <summary>
        /// Обновить свойства, считанные из комнат в квартире
        /// </summary>
        public void ReadAreas()
        {
            // Only the first room is read, because SetAreas writes the same areas to every room;
            // the values are converted with ToM2. With no rooms, the previous areas remain.
            if (_rooms.Any())
            {
                var room = _rooms.First();
                FlatArea = room.GetParameterDoubleValue(ParameterKeyName.FlatArea).ToM2();
                LivingArea = room.GetParameterDoubleValue(ParameterKeyName.LivingArea).ToM2();
                TotalArea = room.GetParameterDoubleValue(ParameterKeyName.TotalArea).ToM2();
                TotalAreaWithoutFactor = room.GetParameterDoubleValue(ParameterKeyName.TotalAreaWithoutFactor).ToM2();
                UnheatedRoomsArea = room.GetParameterDoubleValue(ParameterKeyName.UnheatedRoomsArea).ToM2();
                UnheatedRoomsAreaWithFactor = room.GetParameterDoubleValue(ParameterKeyName.UnheatedRoomsAreaWithFactor).ToM2();
            }
        }

        /// <summary>
        /// Обновляем состав помещений - обновляем помещения в квартире на основе их ID
        /// Если одно из помещений недействительно или его ID квартиры не равен ID квартиры - возвращаем false
        /// </summary>
        /// <returns></returns>
        public bool RefreshFromModel()
        {
            // An empty flat cannot be refreshed.
            if (_rooms.Count == 0)
                return false;
            foreach (var roomWrapper in _rooms)
            {
                // The property pattern also rejects a null SourceRoom, not only one whose object
                // is no longer valid.
                if (roomWrapper.SourceRoom is not { IsValidObject: true })
                    return false;
                // The FlatId parameter is read as a double and truncated to int. A room now tagged
                // with another flat's id fails the whole refresh. The loop stops at the first
                // failure, before any value is reloaded.
                if ((int)roomWrapper.GetParameterDoubleValue(ParameterKeyName.FlatId) != Id)
                    return false;
            }

            ReadAreas();
            // Clearing the cache makes the next Number read go back to the first room.
            _number = null;
            OnPropertyChanged(nameof(Number));
            OnPropertyChanged(nameof(FlatType));
            OnPropertyChanged(nameof(Locked));
            OnPropertyChanged(nameof(IsMultilevel));

            return true;
        }

        public void SetAreas(
            double flatArea,
            double livingArea,
            double totalArea,
            double totalAreaWithoutFactor,
            double unheatedRoomsArea,
            double unheatedRoomsAreaWithFactor,
            bool throwExceptionIfNaN)
        {
            // With the flag set, the first NaN argument throws before any property or parameter is
            // touched. Without the flag, NaN simply means "leave this area unchanged".
            if (throwExceptionIfNaN)
            {
                if (double.IsNaN(flatArea))
                    throw new ArgumentOutOfRangeException(nameof(flatArea));
                if (double.IsNaN(livingArea))
                    throw new ArgumentOutOfRangeException(nameof(livingArea));
                if (double.IsNaN(totalArea))
                    throw new ArgumentOutOfRangeException(nameof(totalArea));
                if (double.IsNaN(totalAreaWithoutFactor))
                    throw new ArgumentOutOfRangeException(nameof(totalAreaWithoutFactor));
                if (double.IsNaN(unheatedRoomsArea))
                    throw new ArgumentOutOfRangeException(nameof(unheatedRoomsArea));
                if (double.IsNaN(unheatedRoomsAreaWithFactor))
                    throw new ArgumentOutOfRangeException(nameof(unheatedRoomsAreaWithFactor));
            }

            // For example, with the flag off and livingArea NaN, LivingArea keeps its value and
            // that parameter is skipped on every room, while the other five areas are stored and
            // written.
            if (!double.IsNaN(flatArea))
                FlatArea = flatArea;
            if (!double.IsNaN(livingArea))
                LivingArea = livingArea;
            if (!double.IsNaN(totalArea))
                TotalArea = totalArea;
            if (!double.IsNaN(totalAreaWithoutFactor))
                TotalAreaWithoutFactor = totalAreaWithoutFactor;
            if (!double.IsNaN(unheatedRoomsArea))
                UnheatedRoomsArea = unheatedRoomsArea;
            if (!double.IsNaN(unheatedRoomsAreaWithFactor))
                UnheatedRoomsAreaWithFactor = unheatedRoomsAreaWithFactor;

            // Areas arrive in square metres and are converted with ToFt2 for the room parameters,
            // the reverse of ReadAreas.
            foreach (var roomWrapper in GetRooms())
            {
                if (!double.IsNaN(livingArea))
                    roomWrapper.SetParameterValue(ParameterKeyName.LivingArea, livingArea.ToFt2());
                if (!double.IsNaN(flatArea))
                    roomWrapper.SetParameterValue(ParameterKeyName.FlatArea, flatArea.ToFt2());
                if (!double.IsNaN(totalArea))
                    roomWrapper.SetParameterValue(ParameterKeyName.TotalArea, totalArea.ToFt2());
                if (!double.IsNaN(totalAreaWithoutFactor))
                    roomWrapper.SetParameterValue(ParameterKeyName.TotalAreaWithoutFactor, totalAreaWithoutFactor.ToFt2());
                if (!double.IsNaN(unheatedRoomsArea))
                    roomWrapper.SetParameterValue(ParameterKeyName.UnheatedRoomsArea, unheatedRoomsArea.ToFt2());
                if (!double.IsNaN(unheatedRoomsAreaWithFactor))
                    roomWrapper.SetParameterValue(ParameterKeyName.UnheatedRoomsAreaWithFactor, unheatedRoomsAreaWithFactor.ToFt2());
            }
        }

        public void Lock()
        {
            // Locked is derived from the rooms, so locking means flagging each room and then
            // re-announcing.
            foreach (var roomWrapper in _rooms)
            {
                roomWrapper.Locked = true;
            }

            OnPropertyChanged(nameof(Locked));
        }

        public void Unlock()
        {
            foreach (var roomWrapper in _rooms)
            {
                roomWrapper.Locked = false;
            }

            OnPropertyChanged(nameof(Locked));
        }

        /// <summary>
        /// Возвращает true, если все помещения квартиры имеют функциональное назначение квартиры
        /// </summary>
        /// <returns></returns>
        public bool IsFlatFunctionalPurpose(Settings settings)
        {
            // Returns true for a flat with no rooms.
            return _rooms.All(r => r.IsFlatFunctionalPurpose(settings));
        }

        public void FillMessedRoomsIfMultilevel()
        {
            // Only multilevel flats that have rooms are searched.
            if (!IsMultilevel || _rooms.Count == 0)
                return;
            // Builds a model query joined with And: the rooms category, an Id outside the flat's
            // current rooms, and a FlatId parameter equal to this flat's Id.
            var equalityParameters = new ElementApplyFilter()
            {
                EqualityParametersMatchType = AndOr.And,
                AndOr = AndOr.And
            };
            equalityParameters.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Rooms));
            // The current room ids are joined with semicolons, e.g. "101;102", for the NotEquals
            // condition.
            var equalityParameterValuePairs = new EqualityParameterValue()
            {
                Name = "ID",
                EqualityType = ParameterEqualityType.NotEquals,
                StringValues = string.Join(";", _rooms.Select(r => r.Id))
            };

            equalityParameters.EqualityParameters.Add(equalityParameterValuePairs);
            // The parameter's real name is taken from the first room's FlatId parameter
            // definition, so the first room needs a SourceRoom that has that parameter.
            equalityParameterValuePairs = new EqualityParameterValue()
            {
                Name = _rooms.First().SourceRoom.GetParameterByKeyName(ParameterKeyName.FlatId).Definition.Name,
                EqualityType = ParameterEqualityType.Equals
            };
            equalityParameterValuePairs.StringValues = Id.ToString();
            equalityParameters.EqualityParameters.Add(equalityParameterValuePairs);
            // Found rooms go through AddRange, so Add's Id and purpose checks still apply.
            AddRange(ElementSelectorService.GetRooms(ViewOrModel.Model, true, equalityParameters).Select(r => new RoomWrapper(r)));
        }

        public override string ToString()
        {
            // Lists room ids separated by semicolons, e.g. "101;102;105"; the result is empty when
            // there are no rooms.
            return string.Join(";", _rooms.Select(r => r.Id));
        }
    }
}
