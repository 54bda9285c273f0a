/*
 * Runs the initial room check. It gathers unplaced rooms, and rooms whose functional purpose
 * value, name or geometry fail the rules, into two observable lists that the UI binds to. It also
 * offers commands to delete unplaced rooms and to select the listed problem rooms in Revit.
 * CheckAll runs both scans and then raises HasProblems, while changing SearchUnfilledRoomsIn
 * reruns only the invalid-room scan. A CollectionChanged handler on each list keeps that list's
 * visibility flag equal to whether it has items. The search text filters InvalidRooms by toggling
 * each item's IsVisible rather than removing items, so clearing the text brings every item back.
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
    using Enums;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows;
    using Services;
    using static Utils.RevitInterop;

    internal class InitialCheckPartContext : BasePartContext
    {
        private bool _isVisibleUnplacedRoomsList;
        private bool _isVisibleUnfilledRoomsList;
        private ViewOrModel _searchUnfilledRoomsIn;
        private string _searchUnfilledRoomsValue;

        #region Properties

        public bool IsVisibleUnplacedRoomsList
        {
            get => _isVisibleUnplacedRoomsList;
            set
            {
                if (_isVisibleUnplacedRoomsList == value)
                    return;
                _isVisibleUnplacedRoomsList = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisibleUnfilledRoomsList
        {
            get => _isVisibleUnfilledRoomsList;
            set
            {
                if (_isVisibleUnfilledRoomsList == value)
                    return;
                _isVisibleUnfilledRoomsList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Picks the localized summary for the current search scope; any ViewOrModel value other
        /// than Model or View throws, and the SearchUnfilledRoomsIn setter raises this property so
        /// the text follows the scope.
        /// </summary>
        public string AllRoomsValidMessage
        {
            get
            {
                switch (SearchUnfilledRoomsIn)
                {
                    case ViewOrModel.Model:
                        return Language.GetItem("h83");
                    case ViewOrModel.View:
                        return Language.GetItem("h84");
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public ViewOrModel SearchUnfilledRoomsIn
        {
            get => _searchUnfilledRoomsIn;
            set
            {
                if (_searchUnfilledRoomsIn == value)
                    return;
                _searchUnfilledRoomsIn = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AllRoomsValidMessage));
                // Changing the scope rescans at once, so InvalidRooms always matches the scope
                // shown in the UI.
                CheckInvalidRooms();
            }
        }

        public ObservableCollection<RoomWrapperLight> UnplacedRooms { get; }

        public ObservableCollection<RoomWrapperLight> InvalidRooms { get; }

        /// <summary>
        /// Each read of these properties builds a new RelayCommand over the same private method.
        /// </summary>
        public ICommand ReCheckUnplacedRoomsCommand => new RelayCommand(CheckUnplacedRooms);
        public ICommand ReCheckInvalidRoomsCommand => new RelayCommand(CheckInvalidRooms);

        public ICommand DeleteSelectedUnplacedRooms => new RelayCommand(() =>
        {
            var idsToDelete = UnplacedRooms
                .Where(r => r.IsSelected)
                .Select(r => r.Id)
                .ToList();
            // With nothing selected the command returns before queuing any Revit event.
            if (!idsToDelete.Any())
                return;

            // Model edits go through RevitEvent.Run so the transaction is opened inside the Revit
            // API context.
            RevitEvent.Run(() =>
            {
                try
                {
                    using (var transaction = new Transaction(Utils.RevitInterop.Document, $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("h18")}"))
                    {
                        transaction.Start();
                        Utils.RevitInterop.Document.Delete(idsToDelete);
                        transaction.Commit();
                    }

                    // The list is trimmed only after the commit, so if Delete throws, the
                    // exception box is shown and the list keeps its rooms; the loop walks
                    // backwards so RemoveAt does not shift items not yet visited, e.g. removing
                    // index 3 and then index 1.
                    for (var i = UnplacedRooms.Count - 1; i >= 0; i--)
                    {
                        if (idsToDelete.Contains(UnplacedRooms[i].Id))
                            UnplacedRooms.RemoveAt(i);
                    }
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(exception);
                }
            });
        });

        public ICommand DeleteAllUnplacedRooms => new RelayCommand(() =>
        {
            RevitEvent.Run(() =>
            {
                try
                {
                    using (var transaction = new Transaction(Utils.RevitInterop.Document, $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("h18")}"))
                    {
                        transaction.Start();
                        // Every room in the list is deleted in one transaction, and the list is
                        // cleared only once that commit succeeds.
                        Utils.RevitInterop.Document.Delete(UnplacedRooms.Select(r => r.Id).ToList());
                        transaction.Commit();
                    }

                    UnplacedRooms.Clear();
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(exception);
                }
            });
        });

        public ICommand SelectVisibleUnfilledRooms => new RelayCommand(() =>
        {
            try
            {
                // Only rooms that pass the current search text (IsVisible) are selected and zoomed
                // to, not the whole InvalidRooms list.
                var ids = InvalidRooms
                    .Where(r => r.IsVisible)
                    .Select(r => r.Id)
                    .ToList();
                UiDocument.Selection.SetElementIds(ids);
                UiDocument.ShowElements(ids);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        public string SearchUnfilledRoomsValue
        {
            get => _searchUnfilledRoomsValue;
            set
            {
                if (_searchUnfilledRoomsValue == value)
                    return;
                _searchUnfilledRoomsValue = value;
                OnPropertyChanged();
                // Blank text shows all rooms; otherwise the match is a case-insensitive substring
                // on Name under the current culture, e.g. "kit" keeps "Kitchen".
                if (string.IsNullOrWhiteSpace(value))
                {
                    foreach (var roomWrapperLight in InvalidRooms)
                    {
                        roomWrapperLight.IsVisible = true;
                    }
                }
                else
                {
                    foreach (var roomWrapperLight in InvalidRooms)
                    {
                        roomWrapperLight.IsVisible = roomWrapperLight.Name.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0;
                    }
                }
            }
        }

        /// <summary>
        /// Computed on read; it is raised only from CheckAll, after both lists are rebuilt.
        /// </summary>
        public bool HasProblems => UnplacedRooms.Count > 0 || InvalidRooms.Count > 0;

        #endregion

        public InitialCheckPartContext(MainContext mainContext)
            : base(mainContext)
        {
            UnplacedRooms = new ObservableCollection<RoomWrapperLight>();
            InvalidRooms = new ObservableCollection<RoomWrapperLight>();
            // These handlers keep the two visibility flags equal to whether each list has items
            // after every Add, Remove or Clear.
            UnplacedRooms.CollectionChanged += (_, _) => IsVisibleUnplacedRoomsList = UnplacedRooms.Any();
            InvalidRooms.CollectionChanged += (_, _) => IsVisibleUnfilledRoomsList = InvalidRooms.Any();
        }

        public void CheckAll()
        {
            CheckUnplacedRooms();
            CheckInvalidRooms();
            OnPropertyChanged(nameof(HasProblems));
        }

        private void CheckUnplacedRooms()
        {
            UnplacedRooms.Clear();
            // Unplaced rooms are always looked up in the whole model, whatever
            // SearchUnfilledRoomsIn is set to.
            foreach (var roomWrapperLight in ElementSelectorService.GetRooms(ViewOrModel.Model, false, null)
                .Select(r => new RoomWrapperLight(r))
                .Where(r => !r.IsPlaced))
            {
                UnplacedRooms.Add(roomWrapperLight);
            }
        }

        private void CheckInvalidRooms()
        {
            InvalidRooms.Clear();

            // Allowable values are trimmed and uppercased, but identity values are only uppercased
            // and split on ';', and a null FlatIdentityValue gives an empty list.
            var allowableValues = MainContext.Configuration.Settings.FunctionalPurposeAllowableValues
                .Select(s => s.Value.Trim().ToUpper())
                .ToList();
            var identityValues = MainContext.Configuration.Settings.FlatIdentityValue?
                .ToUpper().Split(';').ToList() ?? new List<string>();
            // A value listed in both sets is treated as an identity value: with allowable LIVING
            // and OFFICE and identity LIVING, allowable becomes just OFFICE, so LIVING reaches the
            // name and matrix checks below. List.Remove drops only the first match.
            foreach (var identityValue in identityValues)
            {
                if (allowableValues.Contains(identityValue))
                    allowableValues.Remove(identityValue);
            }

            var rooms = ElementSelectorService.GetRooms(SearchUnfilledRoomsIn, false, null).Select(r => new RoomWrapperLight(r));
            var fpParameterName = App.GetParameterName(ParameterKeyName.FunctionalPurpose);

            foreach (var room in rooms)
            {
                // Null and empty string are reported with separate messages (msg1, msg2), and
                // neither goes on to the list checks.
                var value = room.GetParameterValueString(ParameterKeyName.FunctionalPurpose);
                if (value is null)
                {
                    room.ProblemMessages.Add(new ProblemMessage(
                        string.Format(Language.GetItem("msg1"), fpParameterName),
                        ProblemMessageType.InitialCheck));
                }

                if (value == string.Empty)
                {
                    room.ProblemMessages.Add(new ProblemMessage(
                        string.Format(Language.GetItem("msg2"), fpParameterName),
                        ProblemMessageType.InitialCheck));
                }

                if (!string.IsNullOrEmpty(value))
                {
                    // Uppercasing here matches the uppercased lists, so "living" and "LIVING" are
                    // treated alike; a value in neither list is reported with the value appended
                    // in quotes.
                    value = value.ToUpper();

                    if (!identityValues.Contains(value) && !allowableValues.Contains(value))
                    {
                        room.ProblemMessages.Add(new ProblemMessage(
                            $"{string.Format(Language.GetItem("msg3"), fpParameterName)} \"{value}\"",
                            ProblemMessageType.InitialCheck));
                    }
                    else if (identityValues.Contains(value) && !allowableValues.Contains(value))
                    {
                        // Имя не должно быть пустым, если значение ФН входит в список идентифицирующих
                        if (string.IsNullOrEmpty(room.Name))
                        {
                            // The matrix check is skipped when CurrentRoomMatrix is null;
                            // otherwise the room is flagged when no entry's IsSuitableRoomName
                            // accepts its name.
                            room.ProblemMessages.Add(new ProblemMessage(
                                string.Format(Language.GetItem("msg5"), fpParameterName),
                                ProblemMessageType.InitialCheck));
                        }

                        // Должно быть в матрице наименований
                        else if (MainContext.Configuration.CurrentRoomMatrix is not null &&
                                 MainContext.Configuration.CurrentRoomMatrix.Entries.FirstOrDefault(e => e.IsSuitableRoomName(room.Name)) is null)
                        {
                            room.ProblemMessages.Add(new ProblemMessage(
                                string.Format(Language.GetItem("msg6"), fpParameterName),
                                ProblemMessageType.InitialCheck));
                        }
                    }
                }

                // Если помещение размещено, то оно должно быть замкнутым и не должно накладываться на другое
                if (room.IsPlaced)
                {
                    // An unenclosed room is reported only as unenclosed; the redundant check runs
                    // only for enclosed placed rooms.
                    if (room.NotEnclosed)
                    {
                        room.ProblemMessages.Add(new ProblemMessage(
                                Language.GetItem("h185"),
                                ProblemMessageType.InitialCheck));
                    }
                    else if (room.IsRedundant)
                    {
                        room.ProblemMessages.Add(new ProblemMessage(
                            Language.GetItem("h184"),
                            ProblemMessageType.InitialCheck));
                    }
                }
                
                // Messages build up, so one room can carry several, e.g. an empty value and not
                // enclosed. Only rooms with at least one message are listed, and their IsVisible
                // is set from the current search text so a rescan keeps the active filter.
                if (room.ProblemMessages.Any())
                {
                    room.IsVisible = string.IsNullOrWhiteSpace(_searchUnfilledRoomsValue) ||
                                     room.Name.IndexOf(_searchUnfilledRoomsValue, StringComparison.CurrentCultureIgnoreCase) >= 0;
                    InvalidRooms.Add(room);
                }
            }
        }
    }
}
