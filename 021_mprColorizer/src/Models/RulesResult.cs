namespace mprColorizer.Models
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Правила фильтра вида по условию: основные (по параметру с одним значением) и группы правил параметров с
    /// несколькими значениями, каждая из которых объединяется через ИЛИ
    /// </summary>
    public class RulesResult
    {
        /// <summary>Основные правила</summary>
        public List<FilterRule> MainRules { get; } = new List<FilterRule>();

        /// <summary>Группы правил "ИЛИ"</summary>
        public List<List<FilterRule>> SubSetRules { get; } = new List<List<FilterRule>>();
    }
}
