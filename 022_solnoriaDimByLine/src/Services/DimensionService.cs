/*
 * Keeps the dimensions built for the current pick so they can be previewed while the user works
 * and later inserted into the drawing. Each UpdateAndDraw call rebuilds the pending list and
 * replaces the previous one: linear dimensions through DimensionBuilder, arc dimensions through
 * ArcDimensionBuilder. When preview is on, the list is also drawn to the given WorldDraw.
 * ApplyDimensionsToDocument then appends the last built list to the current space in one
 * transaction, while the style and offset are read once from the configuration.
 */
using System.Collections.Generic;
using HostMgd.ApplicationServices;
using solnoriaDimByLine.Configurations;
using solnoriaDimByLine.Utils;
using Teigha.DatabaseServices;
using Teigha.GraphicsInterface;
using Teigha.Geometry;

namespace solnoriaDimByLine.Services
{
    using System.Linq;
    
    /// <summary>Менеджер создания и вставки размеров</summary>
    public class DimensionService
    {
        private readonly ObjectId _dimStyleId;
        private readonly double _offset;
        private bool _showPreviewDimensions;
        private List<Entity> _pendingDimensions = new List<Entity>();

        /// <summary>Инициализирует новый экземпляр</summary>
        public DimensionService(Configuration configuration)
        {
            // When the configured style name is not found in the active drawing, the drawing's
            // current dimension style is used instead.
            if (DimUtils.IsDimStyleExistsInCurrentDocument(configuration.SelectedDimStyle.Name))
            {
                _dimStyleId = DimUtils.GetDimStyleId(configuration.SelectedDimStyle.Name);
            }
            else
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                _dimStyleId = doc.Database.Dimstyle;
            }

            _offset = configuration.DimensionLineOffset;
            // Only the starting value; the ShowPreviewDimensions property can change it later.
            _showPreviewDimensions = configuration.ShowPreviewDimensions;
        }

        /// <summary>Отображать предварительный просмотр размеров</summary>
        public bool ShowPreviewDimensions
        {
            get => _showPreviewDimensions;
            set => _showPreviewDimensions = value;
        }
        
        /// <summary>Обновить размеры и выполнить их предварительную отрисовку</summary>
        public void UpdateAndDraw(
            WorldDraw draw,
            List<Point3d> intersectionPoints,
            bool groupEqual = false,
            Point3d? dimLinePoint = null)
        {
            // Without a draw context nothing is rebuilt, so the pending list from an earlier call
            // stays as it was.
            if (draw == null)
                return;

            var builder = new DimensionBuilder(_dimStyleId, _offset);
            // The list is rebuilt even when preview is off, so applying later inserts the
            // dimensions for the latest points.
            _pendingDimensions = builder.Build(intersectionPoints, groupEqual, dimLinePoint);

            if (!_showPreviewDimensions)
                return;

            DrawDimensionList(draw, _pendingDimensions);
        }
        
        /// <summary>Обновить угловые размеры и выполнить их предварительную отрисовку</summary>
        public void UpdateAndDraw(
            WorldDraw draw,
            List<Point3d> intersectionPoints,
            Point3d center,
            double radius,
            bool groupEqual = false)
        {
            if (draw == null)
                return;

            var builder = new ArcDimensionBuilder(center, radius, _dimStyleId, _offset);
            // As in the linear overload, the pending list is replaced before the preview flag is
            // checked.
            _pendingDimensions = builder.Build(intersectionPoints, groupEqual);

            if (!_showPreviewDimensions)
                return;

            DrawDimensionList(draw, _pendingDimensions);
        }

        /// <summary>Применить размеры к документу</summary>
        /// <param name="countOfCreatedDimensions">Количество созданных размеров</param>
        public void ApplyDimensionsToDocument(out int countOfCreatedDimensions)
        {
            // The count is the number of entities built and is set before any insertion happens.
            countOfCreatedDimensions = _pendingDimensions.Count;

            if (_pendingDimensions == null || _pendingDimensions.Count < 1)
                return;

            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;

            // An open-close transaction; all dimensions are appended in it and committed together
            // at the end.
            using (var t = db.TransactionManager.StartOpenCloseTransaction())
            {
                // Dimensions go to the current space, which is model space or the active layout.
                var blockTableRec = (BlockTableRecord)t.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                foreach (Entity entity in _pendingDimensions)
                {
                    // Entities that are not dimensions skip the annotative step and are appended
                    // as they are.
                    if (entity is Dimension dimension)
                    {
                        // Only for annotative styles: the annotative flag is copied from the
                        // style and the current annotation scale is added. A failure to add the
                        // scale is ignored so the remaining dimensions are still inserted.
                        if (dimension.DimensionStyle.GetObject(OpenMode.ForRead) is DimStyleTableRecord dimStyleTableRecord && dimStyleTableRecord.Annotative == AnnotativeStates.True)
                        {
                            dimension.Annotative = dimStyleTableRecord.Annotative;
                            
                            try
                            {
                                dimension.AddContext(db.Cannoscale);
                            }
                            catch
                            {
                                // ignore
                            }
                        }
                    }
                    
                    blockTableRec.AppendEntity(entity);
                    t.AddNewlyCreatedDBObject(entity, true);
                }

                t.Commit();
            }
        }

        /// <summary>
        /// A null list draws nothing. Each dimension is drawn as simple lines made from it, not as
        /// the dimension entity itself.
        /// </summary>
        private static void DrawDimensionList(WorldDraw draw, List<Entity> dimensions)
        {
            if (dimensions == null)
                return;

            foreach (Entity dimEntity in dimensions)
            {
                foreach (Entity geomEntity in GetDimensionGeometryForPreview(dimEntity))
                    draw.Geometry.Draw(geomEntity);
            }
        }

        private static List<Entity> GetDimensionGeometryForPreview(Entity dimension)
        {
            // Picks the typed overload by runtime type; any other entity gives no preview lines.
            return dimension switch
            {
                RotatedDimension dim => GetDimensionGeometryForPreview(dim),
                ArcDimension dim => GetDimensionGeometryForPreview(dim),
                _ => new List<Entity>()
            };
        }

        private static List<Entity> GetDimensionGeometryForPreview(ArcDimension dimension)
        {
            // Arc dimensions produce no preview lines, so only linear chains are previewed.
            return new List<Entity>();
        }

        private static List<Entity> GetDimensionGeometryForPreview(RotatedDimension dimension)
        {
            // Использую собственный метод создания линий размера для предварительного просмотра.
            // Это не совсем корректно, тк получается не полный размер.
            // Но мне на данный момент проще отрисовывать сами параметры размера: его начало и конец и положение линии размера.
            Point3dCollection collection = new Point3dCollection();
            dimension.GetGripPoints(collection, new IntegerCollection(), new IntegerCollection());
            // At least three grip points are required, because the second one is used as the far
            // measured point; with fewer, nothing is drawn for this dimension.
            if (collection.Count < 3)
                return new List<Entity>();

            var a = dimension.XLine1Point;
            var b = collection[1];
            var innerMid = dimension.DimLinePoint;
            // The vector from the midpoint of the measured points to DimLinePoint is the shift of
            // the dimension line. For example, a at (0,0), b at (10,0) and DimLinePoint at (5,2)
            // give a shift of (0,2).
            var mid = a + a.GetVectorTo(b) / 2;
            var offsetVector = mid.GetVectorTo(innerMid);
            // Two extension lines run from the measured points, and the dimension line joins their
            // shifted ends.
            var first = new Line(a, a + offsetVector);
            var second = new Line(a + offsetVector, b + offsetVector);
            var third = new Line(b, b + offsetVector);

            return new List<Entity>(3) { first, second, third };
        }
    }
}
