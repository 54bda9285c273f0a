using Expression.Core.Enums;
using Expression.Core.Functions;
using System.Collections.Generic;

namespace Expression.Core.Expression
{
    /// <summary>
    /// Экземпляр класса содержит параметры для парсера
    /// </summary>
    public class ExpressionOptions
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="numericMatchTolerance">
        /// Процентная доля на которую можно округлять при сравнении числовых параметров
        /// </param>
        /// <param name="caseSensitive">Учитывать регистр текста или нет</param>
        /// <param name="numberSeparator">Разделитель для дробных чисел</param>
        /// <param name="functionNameMapEntries">Таблица переименования функций</param>
        /// <param name="languageProvider">Провайдер языка</param>
        public ExpressionOptions(
            double numericMatchTolerance, 
            bool caseSensitive, 
            NumberSeparator numberSeparator,
            IList<IFunctionNameMapEntry> functionNameMapEntries,
            ILanguageProvider languageProvider)
        {
            // The tolerance, case flag and separator are stored exactly as passed; no range check
            // is made here, so a negative or oversized tolerance reaches the comparisons
            // unchanged.
            NumericMatchTolerance = numericMatchTolerance;
            CaseSensitive = caseSensitive;
            NumberSeparator = numberSeparator;
            // A null rename table becomes an empty list, so callers can enumerate
            // FunctionNameMapEntries without a null check.
            FunctionNameMapEntries = functionNameMapEntries ?? new List<IFunctionNameMapEntry>();
            // The language provider is stored as passed and may be null; code that reads it must
            // allow for that.
            LanguageProvider = languageProvider;
        }

        /// <summary>
        /// Процентная доля на которую можно округлять при сравнении числовых параметров
        /// </summary>
        public double NumericMatchTolerance { get; }

        /// <summary>
        /// Учитывать регистр текста или нет
        /// </summary>
        public bool CaseSensitive { get; }

        /// <summary>
        /// Разделитель для дробных чисел - точка или запятая
        /// </summary>
        public NumberSeparator NumberSeparator { get; }

        /// <summary>
        /// Таблица переименования функций
        /// </summary>
        public IList<IFunctionNameMapEntry> FunctionNameMapEntries { get; }

        /// <summary>
        /// Провайдер языка, используемого в формуле
        /// </summary>
        public ILanguageProvider LanguageProvider { get; }

        /// <summary>
        /// Свойство, указывает, что вычисляется формула для валидации
        /// </summary>
        public bool IsValidation { get; set; }

        /// <summary>
        /// Целочисленный индекс, то есть позиция текущего элемента
        /// </summary>
        public int InvokeIndex { get; set; }
    }
}
