using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using mprNumbering.Enums;
using mprNumbering.Services;
using static mprNumbering.Services.AlphabetUtils;

namespace mprNumbering.Models
{
    /// <summary>
    /// Данные нумерации
    /// </summary>
    public abstract class BaseNumerateData
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BaseNumerateData"/>
        /// </summary>
        /// <param name="configuration">Конфигурация нумерации для запуска команды</param>
        /// <param name="userAlphabet">Пользовательский алфавит</param>
        protected BaseNumerateData(NumberingConfiguration configuration, string userAlphabet)
        {
            UserAlphabet = userAlphabet;
            Parameter = configuration.Parameter;
            Step = configuration.Step;
            // The integer step drives string sequences; a fractional step under 1, such as 0.5,
            // becomes 0 here, and 0 is bumped to 1.
            StepInteger = (int)configuration.Step;
            if (StepInteger == 0)
                StepInteger = 1;
            PrefixSuffixSource = configuration.PrefixSuffixSource;
            PrefixParameter = configuration.ParameterForPrefix;
            SuffixParameter = configuration.ParameterForSuffix;
            PrefixParameterDelimiter = configuration.PrefixParameterDelimiter;
            SuffixParameterDelimiter = configuration.SuffixParameterDelimiter;

            StartValue = configuration.StartValue;
            IsAlphabetNumeration = configuration.IsAlphabetNumeration();
            Alphabet = configuration.CurrentAlphabet;
            if (configuration.IsCompositeNumber)
            {
                if (!CompositeNumberGenerator.TryCreate(
                        configuration.Mask,
                        configuration.MaskParts,
                        GetAlphabet(configuration.CurrentAlphabet, userAlphabet),
                        out var compositeNumberGenerator,
                        out _))
                {
                    // Composite settings the generator cannot accept stop the whole numbering run
                    // instead of being ignored.
                    throw new InvalidOperationException("Invalid composite number settings");
                }

                CompositeNumberGenerator = compositeNumberGenerator;
                // NaN marks that the start value is not numeric in string-sequence modes.
                StartValueDouble = double.NaN;
            }
            else if (IsAlphabetNumeration)
            {
                StartValueDouble = double.NaN;
            }
            else
            {
                // A comma is read as a decimal point, so "1,5" and "1.5" both parse to 1.5.
                StartValueDouble = double.Parse(StartValue.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);

                // Counts the digits before the separator so the format keeps leading zeros: "007"
                // gives three.
                var count = 0;
                foreach (var c in StartValue)
                {
                    if (c is ',' or '.')
                        break;
                    if (!char.IsDigit(c))
                        continue;
                    count++;
                }

                var decimalCount = 0;
                if (StartValue.Contains(".") && !StartValue.EndsWith("."))
                {
                    decimalCount = StartValue.Substring(StartValue.IndexOf('.') + 1).Length;
                    DecimalSeparator = ".";
                }
                else if (StartValue.Contains(",") && !StartValue.EndsWith(","))
                {
                    decimalCount = StartValue.Substring(StartValue.IndexOf(',') + 1).Length;
                    DecimalSeparator = ",";
                }
                else
                {
                    DecimalSeparator = ".";
                }

                if (Step % 1 != 0)
                {
                    var stepString = Step.ToString(CultureInfo.InvariantCulture);
                    // Example: a step of 0.25 needs two decimal places, even when the start value
                    // is "1.5".
                    var stepDecimal = stepString.Substring(stepString.IndexOf('.') + 1).Length;

                    if (stepDecimal > decimalCount)
                        decimalCount = stepDecimal;
                }

                // Example: "007.5" with step 1 gives "{0:000.0}".
                Format = decimalCount == 0 ? "{0:" + new string('0', count) + "}" : "{0:" + new string('0', count) + "." + new string('0', decimalCount) + "}";
            }

            Prefix = configuration.Prefix;
            Suffix = configuration.Suffix;
            OrderDirection = configuration.OrderDirection;
            GroupByParameter = configuration.GroupByParameter;
            ParameterForGrouping = configuration.ParameterForGrouping;
            GroupingSource = configuration.GroupingSource;
            InGroupBehaviour = configuration.InGroupBehaviour;
            SortingParameters = configuration.AdditionalSorting
                ? configuration.SortingItems.Where(p => p.Parameter != null).ToList()
                : new List<SortingParameter>();
        }

        /// <summary>
        /// Текущий пользовательский алфавит (может отличаться от того, что в конфигурации, если ключ задан параметром команды)
        /// </summary>
        public string UserAlphabet { get; }

        /// <summary>
        /// Параметр, куда записываются данные нумерации
        /// </summary>
        public ExtParameter Parameter { get; }

        /// <summary>
        /// Стартовое значение нумерации
        /// </summary>
        public string StartValue { get; }

        /// <summary>
        /// Стартовое значение нумерации
        /// </summary>
        public double StartValueDouble { get; }

        /// <summary>
        /// Нумерация по алфавиту
        /// </summary>
        public bool IsAlphabetNumeration { get; }

        /// <summary>
        /// Тип алфавита
        /// </summary>
        public Alphabet Alphabet { get; }

        /// <summary>
        /// Генератор составных номеров для выбранной маски
        /// </summary>
        public CompositeNumberGenerator CompositeNumberGenerator { get; }

        /// <summary>
        /// Number generation is done through strings rather than doubles
        /// </summary>
        public bool IsStringSequence => IsAlphabetNumeration || CompositeNumberGenerator != null;

        /// <summary>
        /// String sequence step
        /// </summary>
        public int StringSequenceStep => CompositeNumberGenerator != null ? 1 : StepInteger;

        /// <summary>
        /// Шаг
        /// </summary>
        public double Step { get; }

        /// <summary>
        /// Целочисленное значение шага
        /// </summary>
        public int StepInteger { get; }

        /// <summary>
        /// Источник префиксов и суффиксов
        /// </summary>
        public PrefixSuffixSource PrefixSuffixSource { get; }

        /// <summary>
        /// Параметр для префикса
        /// </summary>
        public ExtParameter PrefixParameter { get; }

        /// <summary>
        /// Параметр для суффикса
        /// </summary>
        public ExtParameter SuffixParameter { get; }

        /// <summary>
        /// Разделитель для префикса из параметра
        /// </summary>
        public string PrefixParameterDelimiter { get; }

        /// <summary>
        /// Разделитель для суффикса из параметра
        /// </summary>
        public string SuffixParameterDelimiter { get; }
        
        /// <summary>
        /// Префикс
        /// </summary>
        public string Prefix { get; }

        /// <summary>
        /// Суффикс
        /// </summary>
        public string Suffix { get; }

        /// <summary>
        /// Порядок обхода
        /// </summary>
        public OrderDirection OrderDirection { get; }

        /// <summary>
        /// Формат
        /// </summary>
        public string Format { get; }

        /// <summary>
        /// Разделитель целой и дробной части
        /// </summary>
        public string DecimalSeparator { get; }

        /// <summary>
        /// Значение указывает на то, что нужно использовать группировку
        /// </summary>
        public bool GroupByParameter { get; }

        /// <summary>
        /// Параметр для группировки
        /// </summary>
        public ExtParameter ParameterForGrouping { get; }

        /// <summary>
        /// Источник группировки
        /// </summary>
        public GroupingSource GroupingSource { get; }

        /// <summary>
        /// Значение указывает на то, что нужно группировать по группам спецификации
        /// </summary>
        public bool GroupByScheduleGroups => GroupByParameter && GroupingSource == GroupingSource.ScheduleGroups;

        /// <summary>
        /// Значение указывает на то, что нужно группировать по значениям параметра
        /// </summary>
        public bool GroupByParameterValues => GroupByParameter && GroupingSource == GroupingSource.Parameter;

        /// <summary>
        /// Поведение внутри групп
        /// </summary>
        public InGroupBehaviour InGroupBehaviour { get; }

        /// <summary>
        /// Параметры сортировки
        /// </summary>
        public IReadOnlyList<SortingParameter> SortingParameters { get; }

        /// <summary>
        /// Получение очередных значений строковой последовательности
        /// </summary>
        /// <param name="count">Сколько значений нужно вычислить</param>
        public List<string> GetStringValues(int count)
        {
            // A composite generator takes priority over alphabet numbering, and numeric mode
            // returns null.
            if (CompositeNumberGenerator != null)
                return CompositeNumberGenerator.GetValues(count);

            return IsAlphabetNumeration
                ? GetValues(StartValue, count * StepInteger, Alphabet, UserAlphabet)
                : null;
        }
    }
}
