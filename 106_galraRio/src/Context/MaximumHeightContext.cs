using galraRio.Enums;

namespace galraRio.Context
{
    /// <summary>
    /// Разрезание на равные части не выше максимальной высоты
    /// </summary>
    public class MaximumHeightContext : PartContextBase
    {
        private double _maximumHeight = 3000;

        /// <inheritdoc />
        public override SplitMethod SplitMethod => SplitMethod.MaximumHeight;

        /// <summary>Максимальная высота части (мм)</summary>
        public double MaximumHeight
        {
            get => _maximumHeight;
            set
            {
                _maximumHeight = value;
                OnPropertyChanged();
            }
        }
    }
}
