/*
 * Drags a point that places the dimension line for intersection points already found. On every
 * change the dimension preview is redrawn through the shared DimensionService. The caller reads
 * the final point from DimLinePointValue after a successful drag.
 */
using System.Collections.Generic;
using HostMgd.EditorInput;
using Teigha.GraphicsInterface;
using solnoriaDimByLine.Services;
using ModPlusAPI;
using Geometry = Teigha.Geometry;

namespace solnoriaDimByLine.Jig
{
    /// <summary>
    /// Выбор местоположения линии размеров
    /// </summary>
    public class DimLocationJig : DrawJig
    {
        private readonly DimensionService _dimensionService;
        private readonly List<Geometry.Point3d> _intersectionPoints;
        private readonly bool _groupEqual;
        /// <summary>
        /// Starts as the default (0,0,0), so a first sample exactly at the origin reports no
        /// change.
        /// </summary>
        private Geometry.Point3d _dimLinePoint;

        /// <summary>
        /// Выбор местоположения линии размеров
        /// </summary>
        public DimLocationJig(DimensionService dimensionService, List<Geometry.Point3d> intersectionPoints, bool groupEqual)
        {
            _dimensionService = dimensionService;
            _intersectionPoints = intersectionPoints;
            _groupEqual = groupEqual;
        }

        /// <summary>
        /// Местоположение линии размеров
        /// </summary>
        public Geometry.Point3d DimLinePointValue => _dimLinePoint;

        /// <inheritdoc />
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            // No base point is set, so the prompt draws no rubber-band line.
            var jigOptions = new JigPromptPointOptions(Language.GetItem("msg7"))
            {
                UserInputControls = UserInputControls.NoZeroResponseAccepted
            };
            var dres = prompts.AcquirePoint(jigOptions);
            // В случае кнопок PromptStatus.Cancel или PromptStatus.Error, возвращаем SamplerStatus.Cancel;
            if (dres.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;

            // Moves within the global point tolerance are ignored to skip needless redraws.
            if (dres.Value.DistanceTo(_dimLinePoint) < Geometry.Tolerance.Global.EqualPoint)
                return SamplerStatus.NoChange;

            _dimLinePoint = dres.Value;
            return SamplerStatus.OK;
        }

        /// <inheritdoc />
        protected override bool WorldDraw(WorldDraw draw)
        {
            // Each redraw passes the same points and grouping flag with the latest location.
            _dimensionService.UpdateAndDraw(draw, _intersectionPoints, _groupEqual, _dimLinePoint);
            return true;
        }
    }
}
