/*
 * Wraps a selected grid, keeping its reference and the two ends of its curve mapped through the
 * selected element's transform. The base constructor runs first and then Define sets the end
 * points, so subclasses can read StartPoint in their own setup.
 */
using Autodesk.Revit.DB;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    public abstract class GridWrapper : BaseElementWrapper
    {
        protected readonly Grid _grid;

        protected GridWrapper(SelectedElementWrapper selectedElement)
            : base(selectedElement)
        {
            _grid = (Grid)selectedElement.Element;
            Reference = selectedElement.Reference;
            Define();
        }

        public Reference Reference { get; }

        public Curve Curve => _grid.Curve;

        public XYZ StartPoint { get; private set; }

        public XYZ EndPoint { get; private set; }

        private void Define()
        {
            // Define returns early when the base has already marked the element undefined, and
            // marks it undefined itself when the grid has no curve, which leaves both end points
            // null.
            if (!IsDefined)
                return;
            var geometryCurve = _grid.Curve;
            if (geometryCurve == null)
            {
                IsDefined = false;
                return;
            }

            StartPoint = SelectedElement.TransformXyz(geometryCurve.GetEndPoint(0));
            EndPoint = SelectedElement.TransformXyz(geometryCurve.GetEndPoint(1));
        }
    }
}
