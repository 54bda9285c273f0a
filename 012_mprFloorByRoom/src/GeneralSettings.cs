using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace mprFloorByRoom
{
    /// <summary>
    /// Общие настройки создания полов
    /// </summary>
    public class GeneralSettings : ObservableObject
    {
        private SpatialElementBoundaryLocation _boundaryLocation = SpatialElementBoundaryLocation.Finish;

        /// <summary>
        /// Граница помещения, по которой строится контур пола
        /// </summary>
        public SpatialElementBoundaryLocation BoundaryLocation
        {
            get => _boundaryLocation;
            set
            {
                if (_boundaryLocation == value)
                    return;
                _boundaryLocation = value;
                OnPropertyChanged(nameof(BoundaryLocation));
            }
        }
    }
}
