/*
 * Wraps one definition from a shared parameter file as a checkable, filterable list item that
 * remembers which group it was read from. Equality and hashing go only through the wrapped
 * ExternalDefinition. Two wrappers of the same definition therefore compare equal whatever their
 * check or visibility state.
 */
using System;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace dalnoRex.Models.ParameterModels
{
    public class SpfDefinition : ObservableObject, IEquatable<SpfDefinition>
    {
        private bool _isChecked;
        private bool _isVisible = true;

        public SpfDefinition(Definition definition, string groupName)
        {
            // A direct cast, so a Definition that is not an ExternalDefinition throws
            // InvalidCastException here.
            ExternalDefinition = (ExternalDefinition)definition;
            Name = definition.Name;
            GroupName = groupName;
        }

        public ExternalDefinition ExternalDefinition { get; }

        public string Name { get; }

        public string GroupName { get; }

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

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This and the next two properties are plain auto-properties with no change notification.
        /// </summary>
        public bool VisibilityMustIgnoreSearch { get; set; }

        public bool Exists { get; set; }

        public bool IsIndicationVisible { get; set; }

        public bool Equals(SpfDefinition other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Defers to ExternalDefinition's own Equals, which also handles two null definitions.
            return Equals(ExternalDefinition, other.ExternalDefinition);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SpfDefinition)obj);
        }

        public override int GetHashCode()
        {
            // A null definition hashes to 0, which stays consistent with Equals treating two null
            // definitions as equal.
            return ExternalDefinition != null ? ExternalDefinition.GetHashCode() : 0;
        }
    }
}
