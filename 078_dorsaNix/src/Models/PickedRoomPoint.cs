/*
 * Observable model for one room pick. Housing and section labels are fixed at creation, while the
 * picked point, selected room text and numbering direction notify the UI when they change.
 */
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using Autodesk.Revit.DB;
using dorsaNix.Enums;

namespace dorsaNix.Models
{
	public class PickedRoomPoint : ObservableObject
	{
		private XYZ _locationPoint;
		private NumberingDirection _numberingDirection;
		/// <summary>
		/// Starts with the localized text for key h114 until a room is set.
		/// </summary>
		private string _selectedRoom = Language.GetItem("h114");

		public PickedRoomPoint(string housing, string section, NumberingDirection numberingDirection)
		{
			_numberingDirection = numberingDirection;
			Housing = housing;
			Section = section;
		}

		public string Housing { get; }

		public string Section { get; }

		/// <summary>
		/// An empty or null housing hides its field; section follows the same rule.
		/// </summary>
		public bool IsVisibleHousing => !string.IsNullOrEmpty(Housing);

		public bool IsVisibleSection => !string.IsNullOrEmpty(Section);

		public XYZ LocationPoint
		{
			get => _locationPoint;
			set
			{
				// Notification fires only when the new value differs by ==, so repeated assignment
				// of the same value is silent.
				if (_locationPoint == value)
					return;

				_locationPoint = value;
				OnPropertyChanged();
			}
		}

		public string SelectedRoom
		{
			get => _selectedRoom;
			set
			{
				if (_selectedRoom == value)
					return;

				_selectedRoom = value;
				OnPropertyChanged();
			}
		}

		public NumberingDirection NumberingDirection
		{
			get => _numberingDirection;
			set
			{
				if (_numberingDirection == value)
					return;

				_numberingDirection = value;
				OnPropertyChanged();
			}
		}
	}
}
