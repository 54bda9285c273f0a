/*
 * Record row holding a name and a true/false flag for each integer key.
 */
using System.Collections.Generic;

namespace norroLio.Models.Generic;

public record MissingItemRow(string Name, IReadOnlyDictionary<int, bool> Values);
