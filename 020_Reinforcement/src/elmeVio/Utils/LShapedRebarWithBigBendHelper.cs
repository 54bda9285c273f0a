/*
 * Corrects one length parameter of an L-shaped rebar so its bend matches a value derived from the
 * plate anchoring length and the depth hz. The parameter has no known name. So the helper computes
 * every bend the formula can give for the bar diameter and hz over anchoring lengths from hz to
 * 3000 mm, and keeps these in a static cache. It takes the first editable reinforcement-length
 * parameter whose value matches one of them within 0.1 mm, then sets it to the bend for the actual
 * anchoring length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Enums;
using RenbeRia.Utils;
using elmeVio.Models;

namespace elmeVio.Utils
{
    public static class LShapedRebarWithBigBendHelper
    {
        /// <summary>
        /// Process-wide cache keyed by diameter and hz; it only grows and is never cleared.
        /// </summary>
        private static readonly List<PossibleBendValue> PossibleBendValues;

        static LShapedRebarWithBigBendHelper()
        {
            PossibleBendValues = new List<PossibleBendValue>();
        }

        public static void FindAndChangeParameter(Rebar rebar, RebarBarType rebarBarType, AdvancedColumn advancedColumn)
        {
            // hz in mm is plate thickness minus the joint offset from the plate bottom minus half
            // the joint bar diameter; for example 200 − 30 − 16/2 = 162.
            double hz = advancedColumn.Relations.GetLowerFloorOrPlate().Thickness -
                        advancedColumn.ReinforcementData.PlateJointsFromPlateBottomOffset -
                        advancedColumn.ReinforcementData.PlateJointsRebarBarType.ModelDiameterMm / 2;

            var allBendsForDiameterAndHz = AllBendsForDiameterAndHz(
                rebarBarType.GetDiameter(DiameterType.Model),
                hz);

            // With no matching parameter, the rebar is left unchanged.
            var parameter = FindParameter(rebar, allBendsForDiameterAndHz);
            if (parameter != null)
            {
                var anchoringLengthFt = advancedColumn.ReinforcementData.PlateJointsInPlateAnchoring.MmToFt();
                var hzFt = hz.MmToFt();
                // bend = 10d(A − hz)/(A − 10d), a ratio, so feet in give feet out. With d = 16 mm,
                // hz = 162 and A = 500: 160·338/340 ≈ 159.06 mm, then minus d/2 gives ≈ 151.06 mm.
                var bendFt = 10 * rebarBarType.GetDiameter(DiameterType.Model) * (anchoringLengthFt - hzFt) /
                    (anchoringLengthFt - 10 * rebarBarType.GetDiameter(DiameterType.Model));
                var barWithOutRadius = bendFt - rebarBarType.GetDiameter(DiameterType.Model) / 2;
                // The value is written only when it differs by more than 0.0001 ft, so an already
                // correct rebar is not modified.
                if (Math.Abs(parameter.AsDouble() - barWithOutRadius) > 0.0001)
                {
                    parameter.Set(barWithOutRadius);
                }
            }
        }

        private static Parameter FindParameter(Rebar rebar, List<double> allBendsForDiameterAndHz)
        {
            // The first parameter in iteration order that meets the test wins.
            foreach (Parameter parameter in rebar.Parameters)
            {
                if (parameter.Definition.GetDataType() == SpecTypeId.ReinforcementLength &&
                    parameter.StorageType == StorageType.Double &&
                    parameter.IsReadOnly == false &&
                    parameter.UserModifiable)
                {
                    var asDouble = parameter.AsDouble().FtToMm();
                    foreach (double bend in allBendsForDiameterAndHz)
                    {
                        if (Math.Abs(bend - asDouble) < 0.1)
                        {
                            return parameter;
                        }
                    }
                }
            }

            return null;
        }

        private static List<double> AllBendsForDiameterAndHz(double diameter, double hz)
        {
            List<PossibleBendValue> listForSearching;
            // A cached group matches when both diameter and hz are within 0.1 mm; diameter is
            // stored in feet and hz in mm.
            var findedBends = PossibleBendValues.FirstOrDefault(p =>
                Math.Abs(p.RebarDiameter - diameter).FtToMm() < 0.1 &&
                Math.Abs(p.Hz - hz) < 0.1);
            if (findedBends == null)
            {
                listForSearching = GetPossibleBendValues(diameter, hz);
                PossibleBendValues.AddRange(listForSearching);
            }
            else
            {
                listForSearching = PossibleBendValues.Where(p =>
                    Math.Abs(p.RebarDiameter - diameter).FtToMm() < 0.1 &&
                    Math.Abs(p.Hz - hz) < 0.1).ToList();
            }

            // Returns the rounded bend values, one per anchoring length in the group.
            return listForSearching.Select(p => p.BendRadius).ToList();
        }

        private static List<PossibleBendValue> GetPossibleBendValues(double diameter, double hz)
        {
            var hzFt = hz.MmToFt();
            var values = new List<PossibleBendValue>();
            // One candidate for each whole millimetre of anchoring length, from the truncated hz
            // up to 3000; hz = 162 gives 2839 steps.
            for (int i = (int)hz; i <= 3000; i++)
            {
                var anchoringLengthFt = NumericExtensions.MmToFt(i);
                var bendFt = 10 * diameter * (anchoringLengthFt - hzFt) / (anchoringLengthFt - 10 * diameter);
                var barWithOutRadius = bendFt - diameter / 2;
                // When A equals 10d the denominator becomes zero; an infinite result is skipped,
                // while NaN is not caught here.
                if (double.IsInfinity(barWithOutRadius))
                {
                    continue;
                }

                values.Add(new PossibleBendValue
                {
                    Hz = hz,
                    AnchoringLength = i,
                    RebarDiameter = diameter,
                    BendRadius = Math.Round(barWithOutRadius.FtToMm(), 1)
                });
            }

            return values;
        }

        internal class PossibleBendValue
        {
            public double RebarDiameter { get; set; }
            public int AnchoringLength { get; set; }
            public double Hz { get; set; }
            public double BendRadius { get; set; }
        }
    }
}
