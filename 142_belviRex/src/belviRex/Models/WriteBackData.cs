/*
 * Copies the write-back settings from an expression's assignment data when constructed: function,
 * source element parameter, separator, distinct and sort. It keeps the expression itself and
 * starts with an empty Values list for callers to fill.
 */
using System.Collections.Generic;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace belviRex.Models
{
    internal class WriteBackData
    {
        public WriteBackData(Formula.Expression expression)
        {
            var assignmentData = expression.AssignmentData;
            Expression = expression;
            Function = assignmentData.WriteBack.Value;
            Parameter = assignmentData.SourceElementParameter;
            Separator = assignmentData.Separator;
            Distinct = assignmentData.Distinct;
            Sort = assignmentData.Sort;
            // Values is always a new empty list; nothing here applies Separator, Distinct or Sort
            // to it.
            Values = new List<string>();
        }

        public WriteBackFunction Function { get; }

        public string Parameter { get; }

        public Formula.Expression Expression { get; }

        public string Separator { get; }

        public bool Distinct { get; }

        public bool Sort { get; }

        public List<string> Values { get; }
    }
}
