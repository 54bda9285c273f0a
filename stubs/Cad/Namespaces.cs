// Stand-in of the nanoCAD .NET API: the namespace Teigha.DatabaseServices.Filters, which an add-in names but takes nothing from.
#if NANOCAD
namespace Teigha.DatabaseServices.Filters
{
    /// <summary>A filter of the objects of a block (none is applied here).</summary>
    public abstract class Filter
    {
    }
}
#endif
