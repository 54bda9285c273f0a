using System.Collections.Generic;
using Autodesk.Revit.DB;
using belviRex.Enums;

namespace belviRex.Models
{
    /// <summary>
    /// Значение с калькуляционной точки после обработки
    /// </summary>
    internal class ExpressionProcessResult
    {
        /// <summary>
        /// Тип результата обработки
        /// </summary>
        public ProcessResultType Type { get; set; }

        /// <summary>
        /// Позиция символа, определяющего значение в выражении калькуляционной точки
        /// </summary>
        public int ExpressionPosition { get; set; }

        /// <summary>
        /// Значение из калькуляционной точки
        /// </summary>
        public string ExpressionValue { get; set; }

        /// <summary>
        /// Оператор для первого правила. Может быть пустым, если условий в выражении нет или они находятся за границами применения выражения
        /// </summary>
        public string ConditionOperator { get; set; } = "=";

        /// <summary>
        /// Результаты проигрывания выражения
        /// </summary>
        public List<string> PlayResults { get; } = new List<string>();

        /// <summary>
        /// Имя устанавливаемого параметра
        /// </summary>
        public string ParameterToSetName { get; set; }

        /// <summary>
        /// Устанавливаемое значение
        /// </summary>
        public string ValueToSet { get; set; }

        /// <summary>
        /// Текст исключения
        /// </summary>
        public string ExceptionMessage { get; set; }
        
        /// <summary>
        /// Элемент-обработчик
        /// </summary>
        public ElementId ElementId { get; set; }

        /// <summary>
        /// Текущее значение параметра
        /// </summary>
        public string CurrentParameterValue { get; set; }

        /// <summary>
        /// Ключ группирования для режима "Множественное выделение"
        /// </summary>
        public string GroupKey { get; set; }
    }
}
