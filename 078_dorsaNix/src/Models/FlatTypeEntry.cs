/*
 * Holds one editable row of flat-type criteria: a type name, a living-room count, a total-area
 * range and two room-condition strings. Each setter raises a change notification only when the
 * value actually changes. Three validity flags are computed on read. The setters of
 * LivingRoomCount, ContainRooms and NonContainRooms also notify their flag, so a bound view
 * re-evaluates it. IsChecked is view-only state: it is excluded from XML serialization and is not
 * copied by Clone, which FlatTypeTable uses to duplicate rows.
 */
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using System;
using System.Xml.Serialization;

namespace dorsaNix.Models
{
    public class FlatTypeEntry : ObservableObject, ICloneable<FlatTypeEntry>
    {
        private string _flatType;
        private int _livingRoomCount;
        private bool _isChecked;
        private double _minTotalArea;
        private double _maxTotalArea;
        private string _containRooms;
        private string _nonContainRooms;

        public string FlatType
        {
            get => _flatType;
            set
            {
                if (_flatType == value)
                    return;
                _flatType = value;
                OnPropertyChanged();
            }
        }

        public int LivingRoomCount
        {
            get => _livingRoomCount;
            set
            {
                if (_livingRoomCount == value)
                    return;
                _livingRoomCount = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValidLivingRoomCount));
            }
        }

        /// <summary>
        /// A LivingRoomCount of exactly -1 is the only value treated as invalid; 0 and other
        /// negative numbers pass.
        /// </summary>
        public bool IsValidLivingRoomCount => !(LivingRoomCount == -1);

        public double MinTotalArea
        {
            get => _minTotalArea;
            set
            {
                // Changes smaller than 0.01 are dropped. With 50.0 stored, assigning 50.005 keeps
                // 50.0 and raises nothing, while assigning 50.02 stores the new value and
                // notifies.
                if (Math.Abs(_minTotalArea - value) < 0.01)
                    return;
                _minTotalArea = value;
                OnPropertyChanged(); 
            }
        }

        public double MaxTotalArea
        {
            get => _maxTotalArea;
            set
            {
                // Uses the same 0.01 tolerance as MinTotalArea; nothing here checks that the
                // maximum is not below the minimum.
                if (Math.Abs(_maxTotalArea - value) < 0.01)
                    return;
                _maxTotalArea = value;
                OnPropertyChanged();
            }
        }

        public string ContainRooms
        {
            get => _containRooms;
            set
            {
                if (_containRooms == value)
                    return;
                _containRooms = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValidContainRooms));
            }
        }

        public bool IsValidContainRooms => ContainRoomCondition.IsValidConditionString(ContainRooms);

        public string NonContainRooms
        {
            get => _nonContainRooms;
            set
            {
                if (_nonContainRooms == value)
                    return;
                _nonContainRooms = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsValidNonContainRooms));
            }
        }

        public bool IsValidNonContainRooms => ContainRoomCondition.IsValidConditionString(NonContainRooms);

        /// <summary>
        /// XmlIgnore keeps the check state out of XML, so a deserialized entry starts unchecked.
        /// </summary>
        [XmlIgnore]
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

        /// <summary>
        /// Copies every serialized value; IsChecked stays at its default false, so a duplicate
        /// always starts unchecked.
        /// </summary>
        public FlatTypeEntry Clone()
        {
            return new FlatTypeEntry
            {
                FlatType = FlatType,
                LivingRoomCount = LivingRoomCount,
                MinTotalArea = MinTotalArea,
                MaxTotalArea = MaxTotalArea,
                ContainRooms = ContainRooms,
                NonContainRooms = NonContainRooms
            };
        }
    }
}
