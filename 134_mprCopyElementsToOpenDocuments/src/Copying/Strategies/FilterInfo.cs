/*
 * Plain record holding one view filter element with its visibility, enabled flag and graphic
 * overrides.
 */
using Autodesk.Revit.DB;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies
{
    public class FilterInfo
    {
        public FilterElement FilterElement { get; set; }

        public bool IsVisible { get; set; }

        public bool IsEnabled { get; set; }

        public OverrideGraphicSettings OverrideGraphicSettings { get; set; }
    }
}
