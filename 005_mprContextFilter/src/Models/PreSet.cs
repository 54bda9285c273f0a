/*
 * Describes one saved preset that is written to XML. It holds a name, an optional description, and
 * categories that each carry parameters and their values. Visibility is marked XmlIgnore, so it is
 * display-only state and is not saved. DescriptionVisibility and IsWithoutValues are computed from
 * other data and have no backing fields. Because of that, IsWithoutValues bindings refresh only
 * when RiseIsWithoutValuesChanged is called after parameter values are edited.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using ModPlusAPI.Mvvm;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Preset
    /// </summary>
    public class PreSet : ObservableObject
    {
        private string _name;
        private string _description;
        private Visibility _visibility;

        /// <summary>
        /// Preset
        /// </summary>
        public PreSet()
        {
            // Starts with an empty list so that IsWithoutValues and serialization of a new preset
            // meet no null Categories.
            Categories = new List<PreSetCategory>();
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                if (_description == value)
                    return;
                _description = value;
                OnPropertyChanged("Description");
                // DescriptionVisibility is derived from Description, so its binding is refreshed
                // together with it.
                OnPropertyChanged("DescriptionVisibility");
            }
        }

        /// <summary>
        /// Description visibility
        /// </summary>
        public Visibility DescriptionVisibility => string.IsNullOrWhiteSpace(Description)
            ? Visibility.Collapsed
            : Visibility.Visible;

        /// <summary>
        /// Visibility
        /// </summary>
        [XmlIgnore]
        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility == value)
                    return;
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Categories
        /// </summary>
        public List<PreSetCategory> Categories { get; set; }

        /// <summary>
        /// Is preset without values (only elements)
        /// </summary>
        public bool IsWithoutValues
        {
            get
            {
                // Returns false at the first parameter that has any value. It returns true when no
                // parameter has values, including when there are no categories or parameters at
                // all. A Categories or Parameters list set to null makes the loop throw.
                foreach (PreSetCategory category in Categories)
                {
                    foreach (PreSetRevitParameter parameter in category.Parameters)
                    {
                        if (parameter.ParameterValues.Count > 0)
                            return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Raise <see cref="IsWithoutValues"/> changed
        /// </summary>
        public void RiseIsWithoutValuesChanged() => OnPropertyChanged("IsWithoutValues");
    }
}
