/*
 * Orders text entities by the centres that EntityUtils computes, giving a reading order. The
 * chosen comparison type picks one of three rules. Each rule first asks whether the two texts'
 * extents overlap on the cross axis. If they do, the texts count as one line or column and are
 * compared along the main axis; otherwise they are compared along the cross axis.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using mpTableFromEntities.Enum;
using mpTableFromEntities.Utils;
using System.Collections.Generic;

namespace mpTableFromEntities.Comparers
{
    public class MtextPositionComparer : IComparer<Entity>
    {
        private TextPositionComparisonType _comparisonType;
        public MtextPositionComparer(TextPositionComparisonType comparisonType) => _comparisonType = comparisonType;

        public int Compare(Entity entity1, Entity entity2)
        {
            Point3d center1 = EntityUtils.GetTextEntityCenter(entity1);
            Point3d center2 = EntityUtils.GetTextEntityCenter(entity2);

            switch (_comparisonType)
            {
                case TextPositionComparisonType.ByX:
                    return CompareByX(center1, center2, entity1, entity2);
                case TextPositionComparisonType.ByY:
                    return CompareByY(center1, center2, entity1, entity2);
                case TextPositionComparisonType.ByReverseY:
                    return CompareByReverseY(center1, center2, entity1, entity2);
            }

            // Reached only for a value the switch does not handle.
            throw new System.ArgumentException("Logic for enum type is not implemented");
        }

        private int CompareByX(Point3d center1, Point3d center2, Entity entity1, Entity entity2)
        {
            // Texts sharing a Y band sort left to right; otherwise the higher centre sorts first,
            // so lines run top to bottom.
            return EntityUtils.IsTextEntitiesIntersectInY(entity1, entity2) ? center1.X.CompareTo(center2.X) : center2.Y.CompareTo(center1.Y);
        }

        private int CompareByY(Point3d center1, Point3d center2, Entity entity1, Entity entity2)
        {
            // Texts sharing an X band sort by ascending Y; otherwise they sort left to right.
            return EntityUtils.IsTextEntitiesIntersectInX(entity1, entity2) ? center1.Y.CompareTo(center2.Y) : center1.X.CompareTo(center2.X);
        }

        private int CompareByReverseY(Point3d center1, Point3d center2, Entity entity1, Entity entity2)
        {
            // Mirror of CompareByY: descending Y within a shared X band, otherwise right to left.
            return EntityUtils.IsTextEntitiesIntersectInX(entity1, entity2) ? center2.Y.CompareTo(center1.Y) : center2.X.CompareTo(center1.X);
        }
    }
}
