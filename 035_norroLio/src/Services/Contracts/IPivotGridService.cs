using System.Collections.Generic;
using Autodesk.Revit.DB;
using norroLio.Models.Generic;

namespace norroLio.Services.Contracts
{
    /// <summary>
    /// Build pivot grid object
    /// </summary>
    public interface IPivotGridService
    {
        /// <summary>
        /// Build pivot grid object
        /// </summary>
        PivotGridResult Build(IReadOnlyList<Document> docs, DataCache dataCache);
    }
}
