/*
 * Immutable result holding the column descriptions and pivot rows, both read-only lists passed in
 * by the caller.
 */
using System.Collections.Generic;

namespace norroLio.Models.Generic;

public class PivotGridResult
{
    public PivotGridResult(IReadOnlyList<ColumnInfo> columns, IReadOnlyList<PivotRow> rows)
    {
        Columns = columns;
        Rows = rows;
    }

    public IReadOnlyList<ColumnInfo> Columns { get; }

    public IReadOnlyList<PivotRow> Rows { get; }
}
