/*
 * Creates plan dimensions for rectangular columns on the active plan view. Process hands
 * ProcessColumns to RenbeRiaEvent.Run. ProcessColumns wraps the selected family instances and
 * reads the offsets, the cut-plane elevation and the chosen directions. It then calls
 * CreateColumnDimensions for each column and each chosen side inside a single transaction. That
 * method builds the first dimension from the column faces plus the nearest grid, and the second,
 * overall dimension further out; CreateDimension, GetNearestGrid and GetGrids come from
 * BaseService.
 */
namespace mprInteriorPlanDimensions.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Configurations;
    using Enums;
    using Models.Wrappers;
    using ModPlusAPI;
    using RenbeRia.Utils;
    using Utils;

    /// <summary>
    /// Размеры прямоугольных колонн: по граням колонны с привязкой к ближайшей оси (первый размер) и габаритный
    /// размер (второй), по горизонтали и по вертикали, с выбранной стороны или с обеих сторон
    /// </summary>
    public class ColumnsService : BaseService
    {
        /// <summary>
        /// The same object is also passed to the base constructor, so both read the same settings.
        /// </summary>
        private readonly ColumnsConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnsService"/> class.
        /// </summary>
        /// <param name="configuration">Конфигурация</param>
        /// <param name="uiApplication"><see cref="UIApplication"/></param>
        public ColumnsService(ColumnsConfiguration configuration, UIApplication uiApplication)
            : base(uiApplication, configuration)
        {
            _configuration = configuration;
        }

        /// <inheritdoc />
        public override void Process()
        {
            SafeExecute.Execute(() => RenbeRia.RenbeRiaEvent.Run(ProcessColumns));
        }

        private void ProcessColumns()
        {
            // Only family instances whose wrapper reports IsDefined take part; the others are
            // dropped without notice.
            var columns = _configuration.ColumnsSelectorContext.Elements
                .Where(e => e.Element is FamilyInstance)
                .Select(e => new RectangularColumnWrapper(e))
                .Where(c => c.IsDefined)
                .ToList();
            // With nothing to dimension the method returns before a transaction is started.
            if (!columns.Any())
                return;

            // Grids are collected only when binding is on; otherwise an empty list goes to the
            // nearest-grid search.
            var grids = _configuration.ColumnsBindToGrids
                ? GetGrids(_configuration.GridSelectorContext.Elements)
                : new List<LinearGridWrapper>();
            var doc = UiApplication.ActiveUIDocument.Document;
            var view = UiApplication.ActiveUIDocument.ActiveGraphicalView;
            // Offsets are multiplied by the view scale so they keep the same size on the printed
            // sheet: at scale 100 the model distance is 100 times the converted setting, at scale
            // 50 it is 50 times.
            var firstOffset = _configuration.ColumnsFirstOffset.MmToFt() * view.Scale;
            var secondOffset = _configuration.ColumnsSecondOffset.MmToFt() * view.Scale;
            // The cast relies on CommandAvailability allowing the command only in a ViewPlan; the
            // dimension lines are placed at the cut-plane height.
            var elevation = ((ViewPlan)view).GetViewPlanCutPlaneElevation();
            // Top keeps the view's up direction and any other value uses its opposite; the
            // vertical setting picks right or left the same way.
            var viewUp = _configuration.ColumnsHorizontalDimensionsPosition == HorizontalDimensionsPosition.Top
                ? view.UpDirection
                : view.UpDirection.Negate();
            var viewRight = _configuration.ColumnsVerticalDimensionsPosition == VerticalDimensionsPosition.Right
                ? view.RightDirection
                : view.RightDirection.Negate();

            // One transaction for all columns makes the whole run a single undo step.
            using (var transaction = new Transaction(doc, $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("h10")}"))
            {
                transaction.Start();
                foreach (var column in columns)
                {
                    var up = column.GetUpDirection(viewUp);
                    var right = column.GetRightDirection(viewRight);
                    // Each pair is (side the dimension sits on, direction it measures along): the
                    // up-like side measuring along the right-like direction, and the right-like
                    // side measuring along the up-like one.
                    var sides = new List<Tuple<XYZ, XYZ>> { Tuple.Create(up, right), Tuple.Create(right, up) };
                    if (_configuration.ColumnsDimensionSide == DimensionSide.BothSides)
                        sides.AddRange(sides.Select(s => Tuple.Create(s.Item1.Negate(), s.Item2)).ToList());

                    foreach (var side in sides)
                        CreateColumnDimensions(column, side.Item1, side.Item2, grids, firstOffset, secondOffset, elevation);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Dimensions beside the column's side, measuring along the other direction.
        /// </summary>
        private void CreateColumnDimensions(
            RectangularColumnWrapper column,
            XYZ side,
            XYZ measure,
            List<LinearGridWrapper> grids,
            double firstOffset,
            double secondOffset,
            double elevation)
        {
            var faces = column.GetPlanarFaceReferences(measure)
                .Select(r => column.SelectedElement.TransformReference(r))
                .Where(r => r != null)
                .ToList();
            // A dimension needs at least two references, so a column with fewer usable faces gets
            // nothing on this side.
            if (faces.Count < 2)
                return;

            XYZ edge;
            try
            {
                // If the face point cannot be found, the location point is used instead, which
                // makes toEdge 0 and puts the line firstOffset from the column centre rather than
                // from its face.
                edge = column.SelectedElement.TransformXyz(column.GetPointOnFace(side, elevation));
            }
            catch (Exception)
            {
                edge = column.ZeroPlaneLocationPoint;
            }

            var origin = column.ZeroPlaneLocationPoint.GetWithZ(elevation);
            // Distance from the centre to the side face along side. For example, a 600 mm wide
            // column gives about 0.98 ft; with firstOffset 0.8 ft, the first line sits 1.78 ft
            // from the centre.
            var toEdge = (edge - column.ZeroPlaneLocationPoint).DotProduct(side);
            var grid = GetNearestGrid(grids, column.ZeroPlaneLocationPoint, side);

            var first = new ReferenceArray();
            faces.ForEach(first.Append);
            // The grid reference goes into the first dimension only, tying the faces to the
            // nearest grid.
            if (grid != null)
                first.Append(grid.Reference);
            CreateDimension(GetLine(origin + (side * (toEdge + firstOffset)), measure), first);

            // The overall dimension, faces only, sits secondOffset beyond the first and is made
            // only when a grid was found, because without a grid it would repeat the first one.
            if (grid != null && _configuration.ColumnsOutlineDimensions)
            {
                var outline = new ReferenceArray();
                faces.ForEach(outline.Append);
                CreateDimension(GetLine(origin + (side * (toEdge + firstOffset + secondOffset)), measure), outline);
            }
        }

        private static Line GetLine(XYZ point, XYZ direction) => Line.CreateBound(point - direction, point + direction);
    }
}
