/*
 * Orders text entities by their center points, using an overlap test to decide which axis settles
 * the order. Compare gets both centers through EntityUtils, then uses the comparison type fixed in
 * the constructor to pick a rule.
 */
namespace solnoriaTableFromEntities.Comparers;

using System;
using System.Collections.Generic;
using Enum;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Utils;

public class MtextPositionComparer : IComparer<Entity>
{
    private TextPositionComparisonType _comparisonType;
    public MtextPositionComparer(TextPositionComparisonType comparisonType) => _comparisonType = comparisonType;

    public int Compare(Entity entity1, Entity entity2)
    {
        Point3d ent1CenterPoint = EntityUtils.GetTextEntityCenter(entity1);
        Point3d ent2CenterPoint = EntityUtils.GetTextEntityCenter(entity2);

        switch (_comparisonType)
        {
            case TextPositionComparisonType.ByX:
                {
                    return CompareByX(ent1CenterPoint, ent2CenterPoint, entity1, entity2);
                }

            case TextPositionComparisonType.ByY:
                {
                    return CompareByY(ent1CenterPoint, ent2CenterPoint, entity1, entity2);
                }

            case TextPositionComparisonType.ByReverseY:
                {
                    return CompareByReverseY(ent1CenterPoint, ent2CenterPoint, entity1, entity2);
                }

            default:
                // Any enum value without a case throws, so a new TextPositionComparisonType member
                // needs a branch here.
                throw new ArgumentException("Logic for enum type is not implemented");
        }
    }

    /// <summary>
    /// Texts whose Y spans overlap count as one row and are ordered left to right; otherwise the
    /// higher center comes first, e.g. Y 10 before Y 5.
    /// </summary>
    private int CompareByX(Point3d center1, Point3d center2, Entity entity1, Entity entity2)
    {
        if (EntityUtils.IsTextEntitiesIntersectInY(entity1, entity2))
        {
            return center1.X.CompareTo(center2.X);
        }

        return center2.Y.CompareTo(center1.Y);
    }

    /// <summary>
    /// Texts overlapping in X form one column ordered by ascending Y; separate columns are ordered
    /// by ascending X.
    /// </summary>
    private int CompareByY(Point3d center1, Point3d center2, Entity entity1, Entity entity2)
    {
        if (EntityUtils.IsTextEntitiesIntersectInX(entity1, entity2))
        {
            return center1.Y.CompareTo(center2.Y);
        }

        return center1.X.CompareTo(center2.X);
    }

    /// <summary>
    /// Within an X-overlapping column the higher Y comes first, and separate columns run from right
    /// to left.
    /// </summary>
    private int CompareByReverseY(Point3d center1, Point3d center2, Entity entity1, Entity entity2)
    {
        if (EntityUtils.IsTextEntitiesIntersectInX(entity1, entity2))
        {
            return center2.Y.CompareTo(center1.Y);
        }

        return center2.X.CompareTo(center1.X);
    }
}
