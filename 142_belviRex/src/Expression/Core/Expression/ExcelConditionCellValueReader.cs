using System.Collections.Generic;
using Expression.Core.Enums;

namespace Expression.Core.Expression
{
    /// <summary>
    /// Provides access to the value of a cell of excel table in the row that meets the conditions.
    /// </summary>
    /// <param name="conditions">Conditions on the cells of the row</param>
    /// <param name="column">Column of the value: letters or number</param>
    /// <param name="conditionMatch">Whether all conditions or any of them must hold</param>
    /// <returns>Cell value.</returns>
    public delegate string ExcelConditionCellValueReader(List<string> conditions, string column, ConditionMatch conditionMatch);
}
