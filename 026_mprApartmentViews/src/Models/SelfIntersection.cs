/*
 * Immutable record pairing two indices with a point and an IsOverlap flag; it only stores the
 * values passed to its constructor.
 */
using Autodesk.Revit.DB;

namespace mprApartmentViews.Models
{
    public readonly struct SelfIntersection
    {
        public SelfIntersection(int firstIndex, int secondIndex, XYZ point, bool isOverlap)
        {
            FirstIndex = firstIndex;
            SecondIndex = secondIndex;
            Point = point;
            IsOverlap = isOverlap;
        }

        public int FirstIndex { get; }

        public int SecondIndex { get; }

        public XYZ Point { get; }

        public bool IsOverlap { get; }
    }
}
