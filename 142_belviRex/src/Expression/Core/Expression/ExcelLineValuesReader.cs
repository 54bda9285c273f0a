using System.Collections.Generic;
using Expression.Core.Enums;

namespace Expression.Core.Expression
{
    /// <summary>
    /// Provides access to the values of a column or a row of excel table.
    /// </summary>
    /// <param name="lineKind">Column or row</param>
    /// <param name="line">Column (letters or number) or row number</param>
    /// <param name="from">First index of the range (0 - no range)</param>
    /// <param name="to">Last index of the range (0 - no range)</param>
    /// <returns>Cell values.</returns>
    public delegate List<string> ExcelLineValuesReader(ExcelLineKind lineKind, string line, int from, int to);
}
