/*
 * Groups a view with a match flag and the filter records collected for it. The list instance is
 * fixed, and only its contents change.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies
{
    public class ViewFiltersInfo
    {
        public View View { get; set; }

        public bool HasMatch { get; set; }

        public List<FilterInfo> FilterInfos { get; } = new List<FilterInfo>();
    }
}
