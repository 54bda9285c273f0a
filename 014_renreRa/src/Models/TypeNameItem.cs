/*
 * Holds a type's display name and optional family name for XML settings, with the UI state
 * (visibility, selection, not-found flag, duplicate marker) excluded from serialization. IsVisible
 * and IsSelected raise change notifications for binding. Title and FindMatch both use the family
 * name to tell apart types that share a display name.
 */
namespace renreRa.Models {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Implementation of data for TypeName
    /// </summary>
    public class TypeNameItem : ObservableObject, ISearchableItem {
        private bool _isVisible;
        private bool _isSelected;

        public string FamilyName { get; set; }
        [XmlIgnore]
        public bool HasDuplicateName { get; set; }
        /// <summary>
        /// Example: DisplayName "Type A", FamilyName "Basic" and HasDuplicateName true give "Type A
        /// (Basic)"; if either condition fails, only "Type A" is shown.
        /// </summary>
        [XmlIgnore]
        public string Title => HasDuplicateName && !string.IsNullOrEmpty(FamilyName)
            ? $"{DisplayName} ({FamilyName})"
            : DisplayName;

        [XmlIgnore]
        public bool IsVisible {
            get => _isVisible;
            set {
                // The early return skips the notification when the value is unchanged, so bound
                // views are not refreshed needlessly.
                if (value == _isVisible)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        [XmlIgnore]
        public bool IsSelected {
            get => _isSelected;
            set {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Признак, того, что у данного отображаемого имени не найден соответствующий тип
        /// </summary>
        [XmlIgnore]
        public bool IsNotFound { get; set; }

        /// <summary>
        /// Отображаемое имя (DisplayName)
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Признак, отображающий, необходимо ли выбор для всех типов стен
        /// </summary>
        public bool ForAllTypesWalls { get; set; }

        public override string ToString() {
            return Title;
        }

        /// <summary>
        /// Scans candidates for an ordinal match on DisplayName. The first one whose family also
        /// matches, or any name match when FamilyName is empty, is returned at once. Otherwise the
        /// earliest name-only match is returned, or null if no name matches.
        /// </summary>
        public T FindMatch<T>(
            IEnumerable<T> candidates,
            Func<T, string> getName,
            Func<T, string> getFamilyName) where T : class {
            T familyFallback = null;
            foreach (var candidate in candidates) {
                if (!string.Equals(getName(candidate), DisplayName, StringComparison.Ordinal))
                    continue;

                if (string.IsNullOrEmpty(FamilyName) ||
                    string.Equals(getFamilyName(candidate), FamilyName, StringComparison.Ordinal))
                    return candidate;

                // Only the first name match is kept, so the earliest candidate in the sequence
                // wins the fallback.
                if (familyFallback == null)
                    familyFallback = candidate;
            }

            return familyFallback;
        }

        public TypeNameItem Clone() {
            return new TypeNameItem {
                DisplayName = DisplayName,
                FamilyName = FamilyName,
                HasDuplicateName = HasDuplicateName,
                IsVisible = IsVisible,
                IsSelected = IsSelected,
                IsNotFound = IsNotFound,
                ForAllTypesWalls = ForAllTypesWalls
            };
        }
    }
}
