/*
 * Holds a group of shared-parameter definitions behind a three-state check box. Setting the
 * group's IsChecked pushes the value to every definition. A definition's own IsChecked change
 * recomputes the group state as all checked, none checked or mixed. Both paths raise
 * DefinitionIsCheckedChanged so listeners can recount selections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;

namespace dalnoRex.Models.ParameterModels
{
    public class SpfGroup : ObservableObject
    {
        /// <summary>
        /// Starts unchecked.
        /// </summary>
        private bool? _isChecked = false;

        public SpfGroup(string name)
        {
            Name = name;
            Definitions = new List<SpfDefinition>();
        }

        /// <summary>
        /// Only this constructor marks the group as real and subscribes to each definition's
        /// PropertyChanged.
        /// </summary>
        public SpfGroup(DefinitionGroup definitionGroup)
            : this(definitionGroup.Name)
        {
            IsRealGroup = true;
            foreach (var definition in definitionGroup.Definitions.OrderBy(d => d.Name, new OrdinalStringComparer()))
            {
                var def = new SpfDefinition(definition, Name);
                def.PropertyChanged += SpfDefinitionOnPropertyChanged;
                Definitions.Add(def);
            }
        }

        public event EventHandler DefinitionIsCheckedChanged;

        /// <summary>Реальная группа, а не 'Все'</summary>
        public bool IsRealGroup { get; }

        public string Name { get; }

        public List<SpfDefinition> Definitions { get; }

        // Для CheckBox
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;

                // A null from a cycling check box is mapped so a user click never sets the mixed
                // state. For example, true→null becomes false, and false→null becomes true.
                // null→null already returned at the equality check.
                if (value == null && _isChecked == true)
                {
                    // Если был true - то false
                    value = false;
                }
                else
                {
                    if (value == null && _isChecked == false)
                        value = true;
                }

                _isChecked = value;
                OnPropertyChanged();

                // The handler is detached during the push, so this group does not recompute its
                // state once per definition. Other groups subscribed to the same definitions still
                // react.
                foreach (var p in Definitions)
                {
                    p.PropertyChanged -= SpfDefinitionOnPropertyChanged;
                    // value is never null here because both null cases were replaced above.
                    p.IsChecked = value.Value;
                    // For a group built from a name only, this attaches the handler for the first
                    // time, so from then on it also follows its definitions.
                    p.PropertyChanged += SpfDefinitionOnPropertyChanged;
                }

                DefinitionIsCheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SpfDefinitionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SpfDefinition.IsChecked))
            {
                ChangeIsCheckedByDefinitions();
                DefinitionIsCheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ChangeIsCheckedByDefinitions()
        {
            // An empty group counts as all checked, because All is true on an empty list. Example:
            // 3 definitions with 2 checked gives null.
            if (Definitions.All(d => d.IsChecked)) _isChecked = true;
            else if (Definitions.All(d => !d.IsChecked)) _isChecked = false;
            else _isChecked = null;

            // Writes the field directly, bypassing the setter so the state is not pushed back to
            // the definitions.
            OnPropertyChanged(nameof(IsChecked));
        }
    }
}
