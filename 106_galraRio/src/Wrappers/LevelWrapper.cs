/*
 * Bindable level item: its name, a horizontal plane at its project elevation with the matching Z,
 * and a check flag for list selection.
 */
using Autodesk.Revit.DB;

namespace galraRio.Wrappers
{
    public class LevelWrapper : ElementBaseWrapper, ISplitByElement
    {
        private bool _isChecked;

        public LevelWrapper(Level level) : base(level)
        {
            Name = level.Name;
            Plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, level.ProjectElevation));
            Z = level.ProjectElevation;
        }

        public string Name { get; }
        public Plane Plane { get; }
        public double Z { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Notification fires only on a real change, which avoids redundant binding
                // updates.
                if (_isChecked == value)
                    return;

                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
