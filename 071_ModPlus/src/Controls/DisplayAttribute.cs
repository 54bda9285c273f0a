/*
 * An observable attribute-name entry for the pick lists, with a Visible flag that search toggles.
 * Equality and the hash code depend on Name alone, so sets and comparisons treat same-name entries
 * as one, whatever their visibility.
 */
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace ModPlus.Controls
{
    /// <summary>
    /// Models display attribute
    /// </summary>
    public class DisplayAttribute : ObservableObject, ICloneable<DisplayAttribute>
    {
        private bool _visible = true;

        /// <summary>
        /// Default ctor
        /// </summary>
        public DisplayAttribute()
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public DisplayAttribute(string name)
        {
            Name = name;
            // The upper-cased name is computed once here so that searching does not convert it on
            // every keystroke. A null name would throw at ToUpper.
            NameUpper = name.ToUpper();
        }

        /// <summary>
        /// Attribute name
        /// </summary>
        public string Name { get;}

        public string NameUpper { get; }

        /// <summary>
        /// Visible?
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set
            {
                // Notification is raised only on an actual change.
                if (_visible == value)
                    return;
                _visible = value;
                OnPropertyChanged();
            }
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is DisplayAttribute attribute)
            {
                return Name == attribute.Name;
            }

            return false;
        }

        public DisplayAttribute Clone()
        {
            // The copy keeps the current Visible flag as well as the name.
            return new DisplayAttribute(Name) { Visible = Visible };
        }
    }
}
