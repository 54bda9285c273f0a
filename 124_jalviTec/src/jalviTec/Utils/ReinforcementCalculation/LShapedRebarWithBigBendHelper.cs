/*
 * Adjusts a bend radius on an L-shaped rebar to match a plate's anchoring geometry.
 * FindAndChangeParameter derives an offset (hz) from the plate data and asks
 * AllBendsForDiameterAndHz for every radius the bend formula yields for that diameter and offset.
 * FindParameter then locates the rebar's editable length parameter whose value equals one of those
 * radii. Finally, the radius is recomputed from the configured anchoring length and written back.
 * Candidate radii are cached in a static list that every call shares.
 */
namespace jalviTec.Utils.ReinforcementCalculation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using RenbeRia.Enums;
    using RenbeRia.Utils;
    using Models;

    public static class LShapedRebarWithBigBendHelper
    {
        /// <summary>
        /// Only grows. All candidates for one diameter/hz pair are added together in a single
        /// batch, so any match means the full set is present.
        /// </summary>
        private static readonly List<PossibleBendValue> PossibleBendValues;

        static LShapedRebarWithBigBendHelper()
        {
            PossibleBendValues = new List<PossibleBendValue>();
        }

        public static void FindAndChangeParameter(
            Rebar rebar,
            RebarBarType rebarBarType,
            AdvancedPlate advancedPlate,
            bool isByMiddleWalls)
        {
            // hz in millimetres is the thickness minus the offset from the plate bottom minus half
            // the bar diameter. For example, 200 − 30 − 12/2 = 164.
            var wallBottomOffset = isByMiddleWalls
                ? advancedPlate.Thickness
                    - advancedPlate.ReinforcementData.ByMiddleWallsFromPlateBottomOffset
                    - advancedPlate.ReinforcementData.ByMiddleWallsRebarBarType.ModelDiameterMm / 2
                : advancedPlate.Thickness
                    - advancedPlate.ReinforcementData.ByOuterWallsFromPlateBottomOffset
                    - advancedPlate.ReinforcementData.ByOuterWallsRebarBarType.ModelDiameterMm / 2;

            var bends = AllBendsForDiameterAndHz(
                rebarBarType.GetDiameter(DiameterType.Model),
                wallBottomOffset);

            var parameter = FindParameter(rebar, bends);
            if (parameter != null)
            {
                var wallBottomOffsetFt = isByMiddleWalls
                    ? advancedPlate.ReinforcementData.ByMiddleWallsInPlateAnchoring.MmToFt()
                    : advancedPlate.ReinforcementData.ByOuterWallsInPlateAnchoring.MmToFt();

                // d = 10·D·(L − hz)/(L − 10·D) in feet, where L is the configured anchoring length
                // and D is the model diameter. In mm terms, D = 12, L = 500 and hz = 164 give d =
                // 120·336/380 ≈ 106.1, so the radius is ≈ 100.1.
                var d = 10 * rebarBarType.GetDiameter(DiameterType.Model) * (wallBottomOffsetFt - wallBottomOffset.MmToFt())
                    / (wallBottomOffsetFt - 10 * rebarBarType.GetDiameter(DiameterType.Model));

                var bendRadius = d - rebarBarType.GetDiameter(DiameterType.Model) / 2;
                // The parameter is written only when it differs by more than 0.0001 ft, so an
                // already matching value is left untouched.
                if (Math.Abs(parameter.AsDouble() - bendRadius) > 0.0001)
                    parameter.Set(bendRadius);
            }
        }

        /// <summary>
        /// Scans every parameter and returns the first one that is editable, double-valued, of
        /// reinforcement-length type, and within 0.1 mm of a candidate radius. If none qualifies it
        /// returns null, and the caller then changes nothing.
        /// </summary>
        private static Parameter FindParameter(Rebar rebar, List<double> allBendsForDiameterAndHz)
        {
            foreach (Parameter p in rebar.Parameters)
            {
                if (p.Definition.GetDataType() == SpecTypeId.ReinforcementLength
                    && p.StorageType == StorageType.Double && !p.IsReadOnly && p.UserModifiable)
                {
                    var valueMm = p.AsDouble().FtToMm();
                    foreach (var d in allBendsForDiameterAndHz)
                    {
                        if (Math.Abs(d - valueMm) < 0.1)
                        {
                            return p;
                        }
                    }
                }
            }

            return null;
        }

        private static List<double> AllBendsForDiameterAndHz(double diameter, double hz)
        {
            List<PossibleBendValue> bendValues;

            // The diameter difference is converted to mm before being compared with 0.1, while hz
            // is compared directly in mm.
            var f = PossibleBendValues.FirstOrDefault(
                p => Math.Abs(p.RebarDiameter - diameter).FtToMm() < 0.1
                    && Math.Abs(p.Hz - hz) < 0.1);

            if (f == null)
            {
                bendValues = GetPossibleBendValues(diameter, hz);

                PossibleBendValues.AddRange(bendValues);
            }
            else
            {
                bendValues = PossibleBendValues.Where(
                    p => Math.Abs(p.RebarDiameter - diameter).FtToMm() < 0.1
                        && Math.Abs(p.Hz - hz) < 0.1).ToList();
            }

            return bendValues.Select(p => p.BendRadius).ToList();
        }

        private static List<PossibleBendValue> GetPossibleBendValues(double diameter, double hz)
        {
            var wallBottomOffsetFt = hz.MmToFt();
            var bendValues = new List<PossibleBendValue>();

            // Tries every whole-millimetre anchoring length from hz (truncated) up to 3000. If hz
            // exceeds 3000 the list is empty, and then no parameter can match. An infinite radius
            // from a zero denominator is skipped.
            for (int lpi = (int)hz; lpi <= 3000; lpi++)
            {
                double x = lpi.MmToFt();
                var d = 10 * diameter * (x - wallBottomOffsetFt) / (x - 10 * diameter);
                var bendRadius = d - diameter / 2;

                if (double.IsInfinity(bendRadius))
                {
                    continue;
                }

                // The radius is stored in mm rounded to 0.1, which is the same resolution
                // FindParameter matches against.
                bendValues.Add(
                    new PossibleBendValue
                    {
                        Hz = hz,
                        AnchoringLength = lpi,
                        RebarDiameter = diameter,
                        BendRadius = Math.Round(bendRadius.FtToMm(), 1)
                    });
            }

            return bendValues;
        }

        /// <summary>
        /// One candidate: the rebar diameter in feet; hz, anchoring length and bend radius in
        /// millimetres.
        /// </summary>
        internal class PossibleBendValue
        {
            public double RebarDiameter { get; set; }

            public int AnchoringLength { get; set; }

            public double Hz { get; set; }

            public double BendRadius { get; set; }
        }
    }
}
