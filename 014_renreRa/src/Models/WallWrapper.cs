namespace renreRa.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Helpers;
    using RenbeRia.Utils;

    /// <summary>
    /// Стена (основание или отделочная) с преобразованием из документа связи в координаты текущего документа
    /// </summary>
    public class WallWrapper
    {
        private Solid _solid;
        private bool _solidIsComputed;

        /// <summary>
        /// Initializes a new instance of the <see cref="WallWrapper"/> class.
        /// </summary>
        /// <param name="wall">Стена</param>
        /// <param name="transform">Преобразование в координаты текущего документа</param>
        public WallWrapper(Wall wall, Transform transform)
        {
            Wall = wall;
            Transform = transform ?? Transform.Identity;
        }

        /// <summary>Стена Revit</summary>
        public Wall Wall { get; }

        /// <summary>Идентификатор стены</summary>
        public ElementId Id => Wall.Id;

        /// <summary>Документ стены</summary>
        public Document Document => Wall.Document;

        /// <summary>Преобразование в координаты текущего документа</summary>
        public Transform Transform { get; }

        /// <summary>Стена из связанного файла</summary>
        public bool IsFromLink => !Equals(Document, RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document);

        /// <summary>Тип стены</summary>
        public WallType WallType => Wall.WallType;

        /// <summary>Толщина стены</summary>
        public double Width => Wall.Width;

        /// <summary>Витражная стена</summary>
        public bool IsCurtain => Wall.CurtainGrid != null;

        /// <summary>Линия расположения стены в координаты текущего документа</summary>
        public Curve Curve
        {
            get
            {
                var curve = (Wall.Location as LocationCurve)?.Curve;
                return curve == null || Transform.IsIdentity ? curve : curve.CreateTransformed(Transform);
            }
        }

        /// <summary>Граница помещения, вдоль которой стоит стена (для редактирования эскиза)</summary>
        public Curve BoundaryCurve { get; set; }

        /// <summary>Неприсоединённая высота стены</summary>
        public double Height => Wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)?.AsDouble() ?? 0.0;

        /// <summary>Смещение низа стены от уровня</summary>
        public double BottomOffset => Wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET)?.AsDouble() ?? 0.0;

        /// <summary>Смещение низа, заданное пользователем для нижней отделки</summary>
        public double UserBottomOffset { get; set; }

        /// <summary>Смещение низа помещения, в котором создана стена</summary>
        public double BaseOffsetRoom { get; set; }

        /// <summary>Стена должна быть границей помещения</summary>
        public bool IsBorderRoom { get; set; } = true;

        /// <summary>Нижняя стена отделки (делит основание)</summary>
        public bool IsBottomWall { get; set; }

        /// <summary>У стены изменён профиль (есть эскиз)</summary>
        public bool IsModifiedSketch => GetSketchId() != ElementId.InvalidElementId;

        /// <summary>Солид стены в координатах текущего документа</summary>
        public Solid Solid
        {
            get
            {
                if (!_solidIsComputed)
                {
                    _solid = GeometryHelper.GetWallSolid(Wall, Transform);
                    _solidIsComputed = true;
                }

                return _solid;
            }
        }

        /// <summary>Стены, составляющие составную стену</summary>
        public IEnumerable<WallWrapper> StackedWallMembers =>
            Wall.IsStackedWall
                ? Wall.GetStackedWallMemberIds().Select(id => Document.GetElement(id)).OfType<Wall>()
                    .Select(w => new WallWrapper(w, Transform))
                : Enumerable.Empty<WallWrapper>();

        /// <summary>Идентификатор эскиза профиля стены</summary>
        public ElementId GetSketchId() => Wall.SketchId;

        /// <summary>Наименьшая отметка стены (NaN, если не определить)</summary>
        public double GetMinZ() => GetZ(true);

        /// <summary>Наибольшая отметка стены (NaN, если не определить)</summary>
        public double GetMaxZ() => GetZ(false);

        /// <summary>Копия кривых эскиза профиля стены (по контурам), в координатах текущего документа</summary>
        public List<List<Curve>> GetCopySketchProfile()
        {
            if (!(Document.GetElement(GetSketchId()) is Sketch sketch))
                return new List<List<Curve>>();

            return sketch.Profile.Cast<CurveArray>()
                .Select(array => array.Cast<Curve>()
                    .Select(c => Transform.IsIdentity ? c.Clone() : c.CreateTransformed(Transform))
                    .ToList())
                .ToList();
        }

        /// <summary>
        /// Солид над верхней гранью стены заданной высоты (для поиска элементов над стеной)
        /// </summary>
        /// <param name="height">Высота</param>
        public Solid CreateSolidFromTopFace(double height)
        {
            if (Solid == null || height <= 0)
                return null;
            var topFace = Solid.Faces.OfType<PlanarFace>()
                .Where(f => f.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ))
                .OrderByDescending(f => f.Origin.Z)
                .FirstOrDefault();
            if (topFace == null)
                return null;
            return GeometryCreationUtilities.CreateExtrusionGeometry(topFace.GetEdgesAsCurveLoops(), XYZ.BasisZ, height);
        }

        /// <summary>Объединённый солид импостов витражной стены (null, если их нет)</summary>
        public Solid GetMullionsSolid()
        {
            if (!IsCurtain)
                return null;
            var solids = Wall.CurtainGrid.GetMullionIds()
                .Select(id => Document.GetElement(id))
                .Where(e => e != null)
                .SelectMany(e => GeometryHelper.GetSolids(e, Transform))
                .ToList();
            return solids.Any() ? GeometryUtils.GetUnionSolid(solids, false) : null;
        }

        /// <summary>Линии расположения стен имеют общую конечную точку</summary>
        /// <param name="other">Другая стена</param>
        public bool HasSameEndPoint(WallWrapper other) =>
            Curve != null && other.Curve != null && Curve.HasSameEndPoint(other.Curve, 0.0001);

        /// <summary>Стены направлены вдоль одной прямой (параллельны)</summary>
        /// <param name="other">Другая стена</param>
        public bool HasSameDirection(WallWrapper other) =>
            Curve is Line line && other.Curve is Line otherLine && line.Direction.IsParallelTo(otherLine.Direction);

        /// <summary>
        /// Задаёт смещение низа нижней стены отделки, сохраняя отметку её верха: от уровня помещения или от его низа
        /// </summary>
        /// <param name="isBottomOffsetRoomLevel">Смещение отсчитывается от уровня помещения</param>
        public void SetOffset(bool isBottomOffsetRoomLevel)
        {
            var offset = isBottomOffsetRoomLevel ? UserBottomOffset : BaseOffsetRoom + UserBottomOffset;
            var top = BottomOffset + Height;
            if (top - offset <= 0)
                return;
            Wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(offset);
            Wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(top - offset);
        }

        /// <summary>Задаёт стене параметр "Граница помещения" по <see cref="IsBorderRoom"/></summary>
        public void SetBorderRoom()
        {
            Wall.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING)?.Set(IsBorderRoom ? 1 : 0);
        }

        private double GetZ(bool min)
        {
            // по солиду стены, а без него - по уровню, смещению низа и высоте
            if (Solid != null)
            {
                var box = Solid.GetBoundingBox();
                var transform = box.Transform ?? Transform.Identity;
                var z1 = transform.OfPoint(box.Min).Z;
                var z2 = transform.OfPoint(box.Max).Z;
                return min ? Math.Min(z1, z2) : Math.Max(z1, z2);
            }

            if (!(Document.GetElement(Wall.LevelId) is Level level))
                return double.NaN;
            var bottom = Transform.OfPoint(new XYZ(0, 0, level.Elevation + BottomOffset)).Z;
            return min ? bottom : bottom + Height;
        }
    }
}
