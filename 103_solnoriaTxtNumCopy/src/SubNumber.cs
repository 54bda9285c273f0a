namespace solnoriaTxtNumCopy
{
    using System.Globalization;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Число, найденное в тексте
    /// </summary>
    public class SubNumber : ObservableObject
    {
        private double _number;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubNumber"/> class.
        /// </summary>
        /// <param name="numberString">Число, как оно записано в тексте (с точкой или запятой)</param>
        /// <param name="position">Позиция первого символа числа в тексте</param>
        public SubNumber(string numberString, int position)
        {
            NumberString = numberString;
            Position = position;
            _number = double.Parse(numberString.Replace(',', '.').TrimEnd('.'), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Число, как оно записано в тексте
        /// </summary>
        public string NumberString { get; }

        /// <summary>
        /// Позиция первого символа числа в тексте
        /// </summary>
        public int Position { get; }

        /// <summary>
        /// Значение, от которого идет приращение
        /// </summary>
        public double Number
        {
            get => _number;
            set
            {
                if (value.Equals(_number))
                    return;
                _number = value;
                OnPropertyChanged(nameof(Number));
            }
        }
    }
}
