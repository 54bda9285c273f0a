/*
 * Adds the duct's shape, a wrapper for its type and cached sizes to MepCurveWrapper. Sizes are
 * read at construction and must be read again with ReadSizes after the duct is resized.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using syriRix.Models.Types;
using RenbeRia.Utils;

namespace syriRix.Models.MepCurves
{
    internal class DuctWrapper : MepCurveWrapper
    {
        private readonly Duct _duct;

        public DuctWrapper(Duct duct)
            : base(duct)
        {
            _duct = duct;
            Shape = duct.DuctType.Shape;
            Type = new DuctTypeWrapper(duct.DuctType);
            ReadSizes();
        }

        public ConnectorProfileType Shape { get; }

        public DuctTypeWrapper Type { get; }

        public double Diameter { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public double GetMaxSize()
        {
            // For a rectangular duct of 0.5 by 0.3 this returns 0.5. An oval duct never has its
            // Width and Height read, so it returns 0.
            return Shape == ConnectorProfileType.Round ? Diameter : Math.Max(Width, Height);
        }

        /// <summary>
        /// An oval duct leaves all cached sizes untouched.
        /// </summary>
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
        }
    }
}
