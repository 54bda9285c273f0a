using galraRio.Enums;

namespace galraRio.Context
{
    /// <summary>
    /// Разрезание на заданное количество равных частей
    /// </summary>
    public class CountContext : PartContextBase
    {
        private int _count = 2;

        /// <inheritdoc />
        public override SplitMethod SplitMethod => SplitMethod.Count;

        /// <summary>Количество частей</summary>
        public int Count
        {
            get => _count;
            set
            {
                _count = value;
                OnPropertyChanged();
            }
        }
    }
}
