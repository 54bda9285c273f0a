/*
 * Bindable row model for one apartment: it holds the apartment ID value, the view's name, level
 * and Revit id, the bound rooms, area, view presence status and error text, and raises
 * property-changed for each. Setters skip notification when the value is unchanged. Setters whose
 * value feeds a computed property (Rooms, Presence, ViewId) also notify RoomsCount, PresenceText
 * or HasView. Room error ids change only through SetRoomErrorIds, which notifies both the list and
 * HasRoomErrorIds, and CopyToClipboardCommand puts them on the clipboard as one comma-separated
 * string.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using mprApartmentViews.Enums;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Clipboard = System.Windows.Clipboard;
using MessageBoxIcon = ModPlusAPI.Windows.MessageBoxIcon;
using ICommand = System.Windows.Input.ICommand;

namespace mprApartmentViews.Models
{
    /// <summary>
    /// Apartment model item wrapper
    /// </summary>
    public class Apartment : ObservableObject
    {
        private bool _isSelected;
        private string _apartmentIdValue;
        private string _viewName = string.Empty;
        private string _levelName = string.Empty;
        /// <summary>
        /// Starts as an empty collection so RoomsCount is 0 before rooms are assigned; adding to or
        /// removing from this same collection does not raise RoomsCount, only replacing the whole
        /// collection does.
        /// </summary>
        private ObservableCollection<Room> _rooms = new ObservableCollection<Room>();
        private double _area;
        private ApartmentViewPresence _presence;
        private string _error = string.Empty;

        /// <summary>
        /// Set box checked
        /// </summary>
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
        /// The value of "Apartment ID" shared parameter
        /// </summary>
        public string ApartmentIdValue
        {
            get => _apartmentIdValue;
            set
            {
                if (_apartmentIdValue == value)
                    return;
                _apartmentIdValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// View name
        /// </summary>
        public string ViewName
        {
            get => _viewName;
            set
            {
                if (_viewName == value)
                    return;
                _viewName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// View's level name
        /// </summary>
        public string LevelName
        {
            get => _levelName;
            set
            {
                if (value == _levelName)
                    return;
                _levelName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bound rooms
        /// </summary>
        public ObservableCollection<Room> Rooms
        {
            get => _rooms;
            set
            {
                // Reference comparison, so a new collection with identical contents still counts
                // as a change and notifies.
                if (ReferenceEquals(_rooms, value))
                    return;
                _rooms = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(RoomsCount));
            }
        }

        /// <summary>
        /// Number of bound rooms
        /// </summary>
        public int RoomsCount => Rooms?.Count ?? 0;

        /// <summary>
        /// Room errors ids
        /// </summary>
        public IReadOnlyList<ElementId> RoomErrorIds { get; private set; } = new List<ElementId>();

        /// <summary>
        /// Area
        /// </summary>
        public double Area
        {
            get => _area;
            set
            {
                // Exact double comparison; any difference, however small, counts as a change.
                if (value.Equals(_area))
                    return;
                _area = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Presence
        /// </summary>
        public ApartmentViewPresence Presence
        {
            get => _presence;
            set
            {
                if (_presence == value)
                    return;
                _presence = value;
                OnPropertyChanged();
                // PresenceText is computed from Presence, so it is notified here too; any value
                // other than Existing, Created or Updated maps to the fourth text.
                OnPropertyChanged(nameof(PresenceText));
            }
        }

        /// <summary>
        /// Presence text
        /// </summary>
        public string PresenceText =>
            Presence switch
            {
                ApartmentViewPresence.Existing => Language.GetItem("I1"),
                ApartmentViewPresence.Created => Language.GetItem("I2"),
                ApartmentViewPresence.Updated => Language.GetItem("I3"),
                _ => Language.GetItem("I4")
            };

        /// <summary>
        /// Errors
        /// </summary>
        public string Error
        {
            get => _error;
            set
            {
                if (_error == value)
                    return;
                _error = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checking that room term errors exists
        /// </summary>
        public bool HasRoomErrorIds => RoomErrorIds.Count > 0;

        /// <summary>
        /// Copy room error ids to clipboard
        /// </summary>
        public ICommand CopyToClipboardCommand =>
            new RelayCommand<ModPlusWindow>(
                win => SafeExecute.Execute(
                    () =>
                    {
                        // Ids are joined by their string form, e.g. ids 12 and 34 give "12, 34";
                        // an empty list gives an empty string.
                        Clipboard.SetText(string.Join(", ", RoomErrorIds));
                        // A null window skips only the notification; the text is still copied.
                        win?.ShowNotification(Language.GetCommonItem("copied"), NotificationPosition.BottomCenter, 1000);
                    }));

        /// <summary>
        /// The identifier of the corresponding view in the model
        /// </summary>
        public ElementId ViewId
        {
            get => _viewId;
            set
            {
                if (_viewId == value)
                    return;
                _viewId = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasView));
            }
        }

        /// <summary>
        /// A view exists only when the id is neither null nor InvalidElementId, so both a fresh
        /// Apartment and one reset to InvalidElementId report no view.
        /// </summary>
        public bool HasView => ViewId != null && ViewId != ElementId.InvalidElementId;
        private ElementId _viewId;

        /// <summary>
        /// Set error ids
        /// </summary>
        /// <param name="roomErrorIds">Error ids</param>
        public void SetRoomErrorIds(IReadOnlyList<ElementId> roomErrorIds)
        {
            // A null argument becomes an empty list, so RoomErrorIds and HasRoomErrorIds never see
            // null; a non-null list is stored by reference.
            RoomErrorIds = roomErrorIds ?? new List<ElementId>();
            OnPropertyChanged(nameof(RoomErrorIds));
            OnPropertyChanged(nameof(HasRoomErrorIds));
        }
    }
}
