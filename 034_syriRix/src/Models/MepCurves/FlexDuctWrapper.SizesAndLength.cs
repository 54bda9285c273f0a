/*
 * Like DuctWrapper, but for flexible ducts: it caches the shape, sizes and curve length, which
 * ReadSizes refreshes after the element changes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using RenbeRia.Utils;

namespace syriRix.Models.MepCurves
{
    internal class FlexDuctWrapper : MepCurveWrapper
    {
        private readonly FlexDuct _duct;

        public FlexDuctWrapper(FlexDuct duct)
            : base(duct)
        {
            _duct = duct;
            Shape = duct.FlexDuctType.Shape;
            ReadSizes();
        }

        public ConnectorProfileType Shape { get; }

        public double Diameter { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public double Length { get; private set; }

        public void ReadSizes()
        {
            if (Shape == ConnectorProfileType.Round)
            {
                Diameter = _duct.Diameter;
            }
            else if (Shape == ConnectorProfileType.Rectangular)
            {
                Width = _duct.Width;
                Height = _duct.Height;
            }

            // Length comes from the built-in curve length parameter in internal units and is
            // refreshed for every shape.
            Length = _duct.get_Parameter(BuiltInParameter.RBS_CURVE_LENGTH_PARAM).AsDouble();
        }
    }
}
