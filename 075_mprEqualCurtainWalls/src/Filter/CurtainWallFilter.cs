using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace mprEqualCurtainWalls.Filter
{
    /// <summary>
    /// Фильтр совмещённых стен
    /// </summary>
    public class CurtainWallFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem) => elem is Wall wall && wall.WallType.Kind == WallKind.Curtain;

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
