using System;

namespace Microsoft.CodeAnalysis;

/// <summary>
/// Marks a symbol as embedded into the compilation.
/// </summary>
internal sealed class EmbeddedAttribute : Attribute
{
    /// <summary>
    /// Marker attribute with no data; only its presence matters.
    /// </summary>
    public EmbeddedAttribute()
    {
    }
}
