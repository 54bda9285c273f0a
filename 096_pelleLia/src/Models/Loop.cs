/*
 * Keeps a Revit CurveLoop together with a curve list built from it by merging straight segments
 * and then calling Orient with 0.01 on the result.
 */
namespace pelleLia.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.Utils;
    using pelleLia.Application;

    public class Loop
    {
        public Loop(CurveLoop curveLoop)
        {
            try
            {
                CurveLoop = curveLoop;
                var curves = curveLoop.ToList();
                // Merging runs first, so Orient works on the reduced list.
                curves = curves.MergeStraightLines(false);
                curves.Orient(0.01);
                Curves = curves;
            }
            catch
            {
                throw;
            }
        }



        public CurveLoop CurveLoop { get; }

        public List<Curve> Curves { get; }
    }
}
