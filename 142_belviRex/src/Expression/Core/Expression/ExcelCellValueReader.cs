namespace Expression.Core.Expression
{
    /// <summary>
    /// Provides access to the value of an element of excel table.
    /// </summary>
    /// <param name="cellAddress">Cell address, example: A1.</param>
    /// <returns>Cell value.</returns>
    public delegate string ExcelCellValueReader(string cellAddress);
}
