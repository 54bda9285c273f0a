using mprNumbering.Enums;

namespace mprNumbering.Models
{
    /// <summary>
    /// Значение продолжения нумерации
    /// </summary>
    public class ContinuationValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContinuationValue"/> class.
        /// </summary>
        public ContinuationValue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContinuationValue"/> class.
        /// </summary>
        public ContinuationValue(string value, bool isAlphabetNumeration, Alphabet alphabet)
        {
            Value = value;
            IsAlphabetNumeration = isAlphabetNumeration;
            Alphabet = alphabet;
        }

        /// <summary>
        /// Значение строки (или числа, если обычная нумерация)
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Нумерация по алфавиту
        /// </summary>
        public bool IsAlphabetNumeration { get; set; }

        /// <summary>
        /// Используемый алфавит
        /// </summary>
        public Alphabet Alphabet { get; set; }
    }
}
