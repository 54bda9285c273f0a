/*
 * Base for reinforcement wrappers: it reads the element's geometry once in the constructor,
 * keeping its straight lines and the centre of its model bounding box.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    public abstract class ReinforcementWrapper : BaseElementWrapper
    {
        /// <summary>
        /// References are computed so the lines can later give endpoint references for dimensions.
        /// </summary>
        private static readonly Options GeometryOptions = new()
            { ComputeReferences = true, IncludeNonVisibleObjects = true };

        protected ReinforcementWrapper(SelectedElementWrapper element)
            : base(element)
        {
            Define();
        }

        public XYZ CenterPoint { get; private set; }

        public List<Line> Lines { get; private set; }

        private void Define()
        {
            var geometryElement = Element.get_Geometry(GeometryOptions);
            // Only top-level Line objects are taken, and only when the geometry holds no Arc;
            // otherwise Lines stays null.
            if (!geometryElement.OfType<Arc>().Any())
                Lines = geometryElement.OfType<Line>().ToList();
            var bBox = Element.get_BoundingBox(null);
            var max = bBox.Max;
            var min = bBox.Min;
            CenterPoint = (max + min) / 2;
        }
    }
}
