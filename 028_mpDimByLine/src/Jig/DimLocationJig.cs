/*
 * Second drag after a line pick, in which the user chooses where the dimension lines go. The
 * intersection points and the grouping flag are fixed at construction. Each sample that moves
 * beyond point tolerance replaces _dimLinePoint, and every WorldDraw redraws the preview through
 * DimensionService with that point. The handler reads DimLinePointValue only after an OK drag.
 */
namespace mpDimByLine.Jig
{
    using System.Collections.Generic;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.GraphicsInterface;
    using ModPlusAPI;
    using Services;

    /// <summary>
    /// Жиг для размещения линий размеров
    /// </summary>
    public class DimLocationJig : DrawJig
    {
        private readonly DimensionService _dimensionService;
        private readonly List<Point3d> _intersectionPoints;
        private readonly bool _groupEqual;

        /// <summary>
        /// Starts at the origin, so a first sample at the origin is reported as NoChange.
        /// </summary>
        private Point3d _dimLinePoint;

        /// <summary>Инициализирует новый экземпляр класса DimLocationJig</summary>
        /// <param name="dimensionService">Dimension service</param>
        /// <param name="intersectionPoints">Точки пересечения</param>
        /// <param name="groupEqual">Группировать ли одинаковые размеры</param>
        public DimLocationJig(
            DimensionService dimensionService,
            List<Point3d> intersectionPoints,
            bool groupEqual)
        {
            _dimensionService = dimensionService;
            _intersectionPoints = intersectionPoints;
            _groupEqual = groupEqual;
        }

        /// <summary>Выбранная точка для размещения линий размеров</summary>
        public Point3d DimLinePointValue => _dimLinePoint;

        /// <inheritdoc />
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            // Enter is accepted as a null response. It yields a non-OK status and thus Cancel, so
            // the handler keeps its previous dimension-line point.
            var jigOpts = new JigPromptPointOptions(Language.GetItem("msg7"))
            {
                UserInputControls =
                    UserInputControls.NullResponseAccepted
            };

            var dres = prompts.AcquirePoint(jigOpts);

            if (dres.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }

            if (dres.Value.DistanceTo(_dimLinePoint) < Tolerance.Global.EqualPoint)
            {
                return SamplerStatus.NoChange;
            }

            _dimLinePoint = dres.Value;
            return SamplerStatus.OK;
        }

        /// <inheritdoc />
        protected override bool WorldDraw(WorldDraw draw)
        {
            // Redrawn on every frame, not only after a change, using the latest accepted point.
            _dimensionService.UpdateAndDraw(draw, _intersectionPoints, _groupEqual, _dimLinePoint);
            return true;
        }
    }
}
