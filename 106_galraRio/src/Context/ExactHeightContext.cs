/*
 * Holds the two user inputs for splitting into parts of one fixed height: the height in
 * millimetres, 3000 by default, and where the leftover remainder goes.
 */
using galraRio.Enums;

namespace galraRio.Context
{
    /// <summary>
    /// Разрезание на части точной высоты с остатком
    /// </summary>
    public class ExactHeightContext : PartContextBase
    {
        private double _exactHeight = 3000;
        /// <summary>
        /// Starts at the enum's zero value until the user chooses.
        /// </summary>
        private RemainderOffset _remainderOffset;

        /// <inheritdoc />
        public override SplitMethod SplitMethod => SplitMethod.ExactHeight;

        /// <summary>Высота части (мм)</summary>
        public double ExactHeight
        {
            get => _exactHeight;
            set
            {
                _exactHeight = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Положение остатка</summary>
        public RemainderOffset RemainderOffset
        {
            get => _remainderOffset;
            set
            {
                _remainderOffset = value;
                OnPropertyChanged();
            }
        }
    }
}
