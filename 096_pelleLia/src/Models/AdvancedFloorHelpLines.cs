namespace pelleLia.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Вспомогательные линии продвинутой плиты перекрытия
    /// </summary>
    public class AdvancedFloorHelpLines
    {
        private readonly AdvancedFloor _advancedFloor;
        private readonly List<HelpLine> _topLongitudinalProjectedOnTopPlane;
        private readonly List<HelpLine> _topTransverseProjectedOnTopPlane;
        private readonly List<HelpLine> _bottomLongitudinalProjectedOnTopPlane;
        private readonly List<HelpLine> _bottomTransverseProjectedOnTopPlane;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AdvancedFloorHelpLines"/>
        /// </summary>
        /// <param name="advancedFloor">Продвинутая плита перекрытия</param>
        public AdvancedFloorHelpLines(AdvancedFloor advancedFloor)
        {
            // The floor is kept so that projections read its top face at call time, not when this
            // object is built.
            _advancedFloor = advancedFloor;

            // The four background lists hold the full bar lines, before any trimming by the slab
            // edges. Callers fill them through the getters.
            BackgroundTopMeshLongitudinalLines = new List<HelpLine>();
            BackgroundTopMeshTransverseLines = new List<HelpLine>();
            BackgroundBottomMeshLongitudinalLines = new List<HelpLine>();
            BackgroundBottomMeshTransverseLines = new List<HelpLine>();

            // The projected lists start empty, which the getters treat as "not yet computed".
            _topLongitudinalProjectedOnTopPlane = new List<HelpLine>();
            _topTransverseProjectedOnTopPlane = new List<HelpLine>();
            _bottomLongitudinalProjectedOnTopPlane = new List<HelpLine>();
            _bottomTransverseProjectedOnTopPlane = new List<HelpLine>();
        }

        /// <summary>
        /// Линии фоновой верхней фоновой продольной арматуры
        /// <remarks>Полная без учета вычела (обрезки) краями</remarks>
        /// </summary>
        public List<HelpLine> BackgroundTopMeshLongitudinalLines { get; }

        /// <summary>
        /// Линии фоновой верхней фоновой поперечной арматуры
        /// <remarks>Полная без учета вычела (обрезки) краями</remarks>
        /// </summary>
        public List<HelpLine> BackgroundTopMeshTransverseLines { get; }

        /// <summary>
        /// Линии фоновой нижней фоновой продольной арматуры
        /// <remarks>Полная без учета вычела (обрезки) краями</remarks>
        /// </summary>
        public List<HelpLine> BackgroundBottomMeshLongitudinalLines { get; }

        /// <summary>
        /// Линии фоновой нижней фоновой поперечной арматуры
        /// <remarks>Полная без учета вычела (обрезки) краями</remarks>
        /// </summary>
        public List<HelpLine> BackgroundBottomMeshTransverseLines { get; }

        /// <summary>
        /// Очищает информацию
        /// </summary>
        public void Clear()
        {
            BackgroundTopMeshLongitudinalLines.Clear();
            BackgroundTopMeshTransverseLines.Clear();
            BackgroundBottomMeshLongitudinalLines.Clear();
            BackgroundBottomMeshTransverseLines.Clear();

            // The caches are cleared together with the source lists. Otherwise the getters would
            // keep returning projections of lines that have been removed.
            _topLongitudinalProjectedOnTopPlane.Clear();
            _topTransverseProjectedOnTopPlane.Clear();
            _bottomLongitudinalProjectedOnTopPlane.Clear();
            _bottomTransverseProjectedOnTopPlane.Clear();
        }

        /// <summary>
        /// Получить линии верхней продольной арматуры, спроецированные на верхнюю грань
        /// </summary>
        public List<HelpLine> GetTopLongitudinalLinesProjectedOnTopPlane()
        {
            // The projected list doubles as a cache: once it holds anything it is returned as is,
            // so new background lines added later are not projected until Clear empties it. An
            // empty background list gives an empty cache, so the projection is simply retried on
            // every call.
            if (_topLongitudinalProjectedOnTopPlane.Any())
                return _topLongitudinalProjectedOnTopPlane;

            foreach (var line in BackgroundTopMeshLongitudinalLines)
            {
                // Both ends are projected onto the slab's top face, so a bar drawn at any level
                // ends up on the top plane. A point that has no projection onto the face is
                // projected onto the face plane instead.
                var projectedFrom = ProjectOnTopFace(line.End0);
                var projectedTo = ProjectOnTopFace(line.End1);
                // The result is a new HelpLine built from the two projected ends. The source line
                // is left unchanged.
                _topLongitudinalProjectedOnTopPlane.Add(HelpLine.CreateBound(projectedFrom, projectedTo));
            }

            return _topLongitudinalProjectedOnTopPlane;
        }

        /// <summary>
        /// Получить линии верхней поперечной арматуры, спроецированные на верхнюю грань
        /// </summary>
        public List<HelpLine> GetTopTransverseLinesProjectedOnTopPlane()
        {
            // This works the same way as the top longitudinal cache, but for transverse bars.
            if (_topTransverseProjectedOnTopPlane.Any())
                return _topTransverseProjectedOnTopPlane;

            foreach (var line in BackgroundTopMeshTransverseLines)
            {
                var projectedFrom = ProjectOnTopFace(line.End0);
                var projectedTo = ProjectOnTopFace(line.End1);
                _topTransverseProjectedOnTopPlane.Add(HelpLine.CreateBound(projectedFrom, projectedTo));
            }

            return _topTransverseProjectedOnTopPlane;
        }

        /// <summary>
        /// Получить линии нижней продольной арматуры, спроецированные на верхнюю грань
        /// </summary>
        public List<HelpLine> GetBottomLongitudinalLinesProjectedOnTopPlane()
        {
            // Bottom mesh lines are also projected onto the top face, not the bottom face, so that
            // all four sets lie in one plane.
            if (_bottomLongitudinalProjectedOnTopPlane.Any())
                return _bottomLongitudinalProjectedOnTopPlane;

            foreach (var line in BackgroundBottomMeshLongitudinalLines)
            {
                var projectedFrom = ProjectOnTopFace(line.End0);
                var projectedTo = ProjectOnTopFace(line.End1);
                _bottomLongitudinalProjectedOnTopPlane.Add(HelpLine.CreateBound(projectedFrom, projectedTo));
            }

            return _bottomLongitudinalProjectedOnTopPlane;
        }

        /// <summary>
        /// Получить линии нижней поперечной арматуры, спроецированные на верхнюю грань
        /// </summary>
        public List<HelpLine> GetBottomTransverseLinesProjectedOnTopPlane()
        {
            // This works the same way as the bottom longitudinal cache, but for transverse bars.
            if (_bottomTransverseProjectedOnTopPlane.Any())
                return _bottomTransverseProjectedOnTopPlane;

            foreach (var line in BackgroundBottomMeshTransverseLines)
            {
                var projectedFrom = ProjectOnTopFace(line.End0);
                var projectedTo = ProjectOnTopFace(line.End1);
                _bottomTransverseProjectedOnTopPlane.Add(HelpLine.CreateBound(projectedFrom, projectedTo));
            }

            return _bottomTransverseProjectedOnTopPlane;
        }

        private XYZ ProjectOnTopFace(XYZ point)
        {
            // A point outside the face bounds has no projection onto the face, so it is projected
            // onto the face plane.
            var face = _advancedFloor.Geometry.TopFace;
            return face.Project(point)?.XYZPoint
                   ?? point - (face.FaceNormal * face.FaceNormal.DotProduct(point - face.Origin));
        }
    }
}
