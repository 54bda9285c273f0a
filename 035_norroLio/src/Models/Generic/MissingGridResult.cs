/*
 * Immutable record pairing a grid's column descriptions with its boolean rows.
 */
using System.Collections.Generic;

namespace norroLio.Models.Generic;

public record MissingGridResult(
    IReadOnlyList<ColumnInfo> Columns,
    IReadOnlyList<MissingItemRow> Rows);
