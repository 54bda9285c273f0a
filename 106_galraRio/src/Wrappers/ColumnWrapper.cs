/*
 * Wraps a column as a splittable element. It derives a vertical centerline and its lowest and
 * highest Z, and caches the base and top level offsets. Split cuts the column, regenerates the
 * document, rereads this wrapper's centerline and offsets, and wraps the new piece. Offset
 * increases write the Revit parameter and the cached value together, so the cache stays valid only
 * while changes go through this class.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia;
using RenbeRia.Utils;

namespace galraRio.Wrappers
{
    public class ColumnWrapper : ElementBaseWrapper, ISplitElement
    {
        /// <summary>
        /// Shared by every instance; requests no references and no hidden geometry, which is enough
        /// for finding a volume solid.
        /// </summary>
        private static readonly Options Options = new Options
        {
            ComputeReferences = false,
            IncludeNonVisibleObjects = false
        };

        private readonly FamilyInstance _column;
        /// <summary>
        /// Filled only by ReadCenterline, from the centerline end points.
        /// </summary>
        private double _minZ;
        private double _maxZ;

        public ColumnWrapper(FamilyInstance column) : base(column)
        {
            _column = column;

            ReadCenterline();
            ReadOffsets();
        }

        public Line Centerline { get; private set; }

        public double TopOffset { get; private set; }

        public double BottomOffset { get; private set; }

        public bool Splited { get; set; }

        public bool BottomPart { get; set; }

        public bool TopPart { get; set; }

        public double GetStartParameter()
        {
            return Centerline.GetEndParameter(0);
        }

        /// <summary>
        /// Raw parameter of the centerline end, in the curve's own parametrisation.
        /// </summary>
        public double GetEndParameter()
        {
            return Centerline.GetEndParameter(1);
        }

        public bool CanBeSplittedBy(ISplitByElement splitByElement)
        {
            // Only the plane origin's height matters, so a tilted plane is judged by its origin
            // alone.
            return CanBeSplittedBy(splitByElement.Plane.Origin.Z);
        }

        public double GetTopZ()
        {
            return _maxZ;
        }

        public double GetBottomZ()
        {
            return _minZ;
        }

        public ColumnWrapper Split(double parameter)
        {
            var newColumnId = _column.Split(parameter);
            // Regeneration is needed so the shortened column's geometry and parameters are current
            // before they are reread; otherwise the cached centerline and Z range would describe
            // the uncut column.
            _column.Document.Regenerate();
            ReadCenterline();
            ReadOffsets();
            return new ColumnWrapper((FamilyInstance)_column.Document.GetElement(newColumnId));
        }

        /// <summary>
        /// Увеличение смещения снизу
        /// </summary>
        /// <param name="offset">Смещение</param>
        /// <returns>
        /// True - если смещение было применено. 
        /// False - если смещение не было применено (высота элемента вдоль смещения
        /// ограничена уровнем, по которому привязан элемент)
        /// </returns>
        public bool IncreaseBottomOffset(double offset)
        {
            // A parameter reading 1 means the base is attached, so the offset is left unchanged; a
            // missing parameter counts as not attached.
            var flipped = _column.get_Parameter(BuiltInParameter.COLUMN_BASE_ATTACHED_PARAM);
            if (flipped != null && flipped.AsInteger() == 1) return false;
            // Builds on the cached BottomOffset, not a fresh read, so a change made outside this
            // wrapper would be lost.
            _column.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM).Set(BottomOffset + offset);
            BottomOffset += offset;
            return true;
        }

        /// <summary>
        /// Увеличение смещения сверху
        /// </summary>
        /// <param name="offset">Смещение</param>
        /// <returns>
        /// True - если смещение было применено. 
        /// False - если смещение не было применено (высота элемента вдоль смещения
        /// ограничена уровнем, по которому привязан элемент)
        /// </returns>
        public bool IncreaseTopOffset(double offset)
        {
            var flipped = _column.get_Parameter(BuiltInParameter.COLUMN_TOP_ATTACHED_PARAM);
            if (flipped != null && flipped.AsInteger() == 1) return false;
            _column.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM).Set(TopOffset + offset);
            TopOffset += offset;
            return true;
        }

        public bool CanIncreaseOffsets(double topOffset, double bottomOffset)
        {
            // The remaining length after the changes must exceed the tolerance; e.g. length 3,
            // bottomOffset 1, topOffset −1.5 leaves 0.5.
            return Centerline.Length - bottomOffset + topOffset > Constants.HeightTolerance;
        }

        public Solid GetSolid()
        {
            // Takes the first top-level solid that has volume; returns null when none is found.
            foreach (GeometryObject geometryObj in _column.get_Geometry(Options).GetTransformed(Transform.Identity))
                if (geometryObj is Solid solid && solid.HasVolume())
                    return solid;

            return null;
        }

        private void ReadCenterline()
        {
            // A swept-profile column takes its driving curve, which is cast to Line and fails if
            // that curve is not straight.
            if (_column.HasSweptProfile())
            {
                Centerline = (Line)_column.GetSweptProfile().GetDrivingCurve();
            }
            else if (!_column.IsSlantedColumn)
            {
                // A vertical line reaching 1000 units above and below the placement point is
                // trimmed by GetInsideLine to the part inside the column solid and rebuilt as a
                // bound line.
                var lp = ((LocationPoint)_column.Location).Point;
                var line = GeometryUtils.GetInsideLine(GetSolid(),
                    Line.CreateBound(lp - XYZ.BasisZ * 1000, lp + XYZ.BasisZ * 1000));
                Centerline = Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(1));
            }

            // A slanted column without a swept profile matches neither branch and keeps its
            // previous Centerline. Min and max are taken because the end points may run top-down.
            var zs = new List<double> { Centerline.GetEndPoint(0).Z, Centerline.GetEndPoint(1).Z };
            _minZ = zs.Min();
            _maxZ = zs.Max();
        }

        private bool CanBeSplittedBy(double z)
        {
            // The height must lie strictly inside the column with the tolerance kept from both
            // ends; e.g. span 0 to 10 allows Z only in (tolerance, 10 − tolerance).
            return z > _minZ + Constants.HeightTolerance && z < _maxZ - Constants.HeightTolerance;
        }

        private void ReadOffsets()
        {
            BottomOffset = _column.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM).AsDouble();
            TopOffset = _column.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM).AsDouble();
        }
    }
}
