/*
 * Wraps a wall for splitting by height. It caches the base level and offset and either a top level
 * with offset or an unconnected height, and derives the bottom and top elevations from those.
 * Setters write the wall parameter first and then update the cache, so GetTopZ, GetBottomZ and the
 * split checks stay consistent with the wall while all changes go through this class. Duplicate
 * copies the wall in place, so a split can be made from two overlapping walls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace galraRio.Wrappers
{
    public class WallWrapper : ElementBaseWrapper, ISplitElement
    {
        private readonly Wall _wall;

        public WallWrapper(Wall wall) : base(wall)
        {
            _wall = wall;
            ReadOffsetsAndConstraints();
        }

        /// <summary>
        /// Null means the top is unconnected and UserHeight defines the height.
        /// </summary>
        public LevelWrapper TopConstraint { get; private set; }
        public double TopOffset { get; private set; }
        public double UserHeight { get; private set; }
        public LevelWrapper BottomConstraint { get; private set; }
        public double BottomOffset { get; private set; }
        public bool SketchApplied { get; set; }
        public bool Splited { get; set; }
        public bool BottomPart { get; set; }
        public bool TopPart { get; set; }

        public List<List<Curve>> GetCopySketchProfile()
        {
            return new List<List<Curve>>();
        }

        public void RemoveProfileSketch()
        {
        }

        public ElementId GetSketchId() => _wall.SketchId;

        public void CreateProfileSketch()
        {
        }

        public void SetBottomConstraint(LevelWrapper level)
        {
            // The cached level must match the parameter just set, since GetBottomZ reads it.
            _wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).Set(level.Id);
            BottomConstraint = level;
        }

        public void SetBottomOffset(double offset)
        {
            _wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(offset);
            BottomOffset = offset;
        }

        public void IncreaseBottomOffset(double offset)
        {
            // Adds to the cached offset, not a fresh read of the parameter.
            _wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(BottomOffset + offset);
            BottomOffset += offset;
        }

        public void SetTopConstraint(LevelWrapper level)
        {
            _wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(level.Id);
            TopConstraint = level;
            // Zeroed because the height now comes from the level; CanIncreaseOffsets reads
            // UserHeight only while TopConstraint is null.
            UserHeight = 0;
        }

        public void SetUserHeight(double userHeight)
        {
            // Zero or negative heights are rejected before any parameter is touched.
            if (userHeight <= 0)
                throw new ArgumentOutOfRangeException(nameof(userHeight), "User height can't be less or equal zero");

            // The top constraint is cleared before the height is written; the cached top level and
            // offset are reset to match.
            _wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(ElementId.InvalidElementId);
            _wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(userHeight);
            TopConstraint = null;
            TopOffset = 0;
            UserHeight = userHeight;
        }

        public void SetTopOffset(double offset)
        {
            // A top offset applies only to a level-bound top, so an unconnected wall throws.
            if (TopConstraint == null)
                throw new InvalidOperationException("It's impossible set top offset when TopConstraint is null");
            _wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(offset);
            TopOffset = offset;
        }

        public void IncreaseTopOffset(double offset)
        {
            if (TopConstraint == null)
                throw new InvalidOperationException("It's impossible set top offset when TopConstraint is null");

            _wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(TopOffset + offset);
            TopOffset += offset;
        }

        public double GetTopZ()
        {
            // E.g. unconnected: base level 0, offset 0.5, height 3 gives 3.5; constrained: top
            // level 4, offset −0.2 gives 3.8.
            return TopConstraint == null
                ? GetBottomZ() + UserHeight
                : TopConstraint.Z + TopOffset;
        }

        public double GetBottomZ()
        {
            // BottomConstraint is never null after construction, since reading the wall throws
            // without one.
            return BottomConstraint.Z + BottomOffset;
        }

        public WallWrapper Duplicate()
        {
            // A zero translation puts the copy exactly over the original; the first returned id is
            // taken as the wall copy.
            var copiedElementIds = ElementTransformUtils.CopyElement(_wall.Document, _wall.Id, XYZ.Zero);
            return new WallWrapper((Wall)_wall.Document.GetElement(copiedElementIds.First()));
        }

        public bool CanBeSplittedBy(ISplitByElement splitByElement)
        {
            return CanBeSplittedBy(splitByElement.Plane.Origin.Z);
        }

        public bool CanIncreaseOffsets(double topOffset, double bottomOffset)
        {
            if (TopConstraint == null)
            {
                // Unconnected: the height left after moving the bottom up and the top by the given
                // amounts must exceed the tolerance.
                return UserHeight - bottomOffset + topOffset > Constants.HeightTolerance;
            }

            // Top and bottom on the same level: the height is the difference of the current
            // offsets, adjusted by the requested ones.
            if (Math.Abs(TopConstraint.Z - BottomConstraint.Z) < Constants.HeightTolerance)
            {
                return TopOffset - BottomOffset - bottomOffset + topOffset > Constants.HeightTolerance;
            }

            // Otherwise the level spacing is used; e.g. levels 0 and 3 with bottomOffset 1 and
            // topOffset −0.5 give 1.5.
            return TopConstraint.Plane.Origin.Z - BottomConstraint.Plane.Origin.Z - bottomOffset + topOffset > Constants.HeightTolerance;
        }

        private void ReadOffsetsAndConstraints()
        {
            // This first read is the base constraint; a wall without one cannot be wrapped.
            var topConstraintId = _wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).AsElementId();
            if (topConstraintId == null || topConstraintId == ElementId.InvalidElementId)
                throw new ArgumentOutOfRangeException("elementId", $"Wall {_wall.Id} has no bottom constraint");

            BottomConstraint = new LevelWrapper((Level)_wall.Document.GetElement(topConstraintId));
            BottomOffset = _wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble();

            // An invalid id marks an unconnected top; both offsets and the user height are still
            // read.
            topConstraintId = _wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId();
            if (topConstraintId == null || topConstraintId == ElementId.InvalidElementId)
                TopConstraint = null;
            else
                TopConstraint = new LevelWrapper((Level)_wall.Document.GetElement(topConstraintId));

            TopOffset = _wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).AsDouble();
            UserHeight = _wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
        }

        private bool CanBeSplittedBy(double z)
        {
            var bottomZ = GetBottomZ();
            var topZ = GetTopZ();
            // Strictly inside the wall's current span, keeping the tolerance from each end.
            return z > bottomZ + Constants.HeightTolerance && z < topZ - Constants.HeightTolerance;
        }
    }
}
