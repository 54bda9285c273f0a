using Autodesk.Revit.UI.Selection;
using galraRio.Enums;
using ModPlusAPI.Mvvm;

namespace galraRio.Context
{
    /// <summary>
    /// Базовый контекст способа разрезания с зависимостью верха частей стены
    /// </summary>
    public abstract class PartContextBase : ObservableObject, IPartContext
    {
        private WallTopBound _wallTopBound;

        /// <inheritdoc />
        public abstract SplitMethod SplitMethod { get; }

        /// <summary>Зависимость верха частей стены</summary>
        public WallTopBound WallTopBound
        {
            get => _wallTopBound;
            set
            {
                _wallTopBound = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public virtual void PickElements(Selection selection)
        {
        }
    }
}
